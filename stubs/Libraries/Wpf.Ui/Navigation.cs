// Stand-in for the navigation part of Wpf.Ui (package WPF-UI), which no registry here serves.
// Only the members that PlayRoomClient calls: a page from IPageService is put into the window's
// content control, and the view models in the page's DataContext are told when they are left
// and entered.
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace Wpf.Ui;

public interface IPageService
{
    T? GetPage<T>() where T : class;

    FrameworkElement? GetPage(Type pageType);
}

public interface INavigationWindow
{
    bool Navigate(Type pageType);

    void ShowWindow();
}

public interface INavigationService
{
    void SetNavigationControl(ContentControl navigationControl);

    bool Navigate(Type pageType);
}

public class NavigationService(IPageService pageService) : INavigationService
{
    private ContentControl? _navigationControl;

    public void SetNavigationControl(ContentControl navigationControl)
    {
        _navigationControl = navigationControl;
    }

    public bool Navigate(Type pageType)
    {
        var page = pageService.GetPage(pageType);
        if (_navigationControl == null || page == null)
        {
            return false;
        }

        if (_navigationControl.Content is FrameworkElement { DataContext: INavigationAware oldViewModel })
        {
            oldViewModel.OnNavigatedFrom();
        }

        _navigationControl.Content = page;
        (page.DataContext as INavigationAware)?.OnNavigatedTo();
        return true;
    }
}
