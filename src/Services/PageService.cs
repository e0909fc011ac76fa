/*
 * Supplies navigation pages by resolving them from the dependency injection container. Any
 * requested type that is not a WPF FrameworkElement is rejected.
 */
using System.Windows;

namespace PlayRoomClient.Services;

public class PageService(
 IServiceProvider serviceProvider
) : Wpf.Ui.IPageService
{
    ///<inheritdoc/>
    public T? GetPage<T>()
        where T : class
    {
        if (!typeof(FrameworkElement).IsAssignableFrom(typeof(T)))
            throw new InvalidOperationException("The page should be a WPF control.");

        // Returns null when the page type is not registered with the service provider.
        return (T?)serviceProvider.GetService(typeof(T));
    }

    ///<inheritdoc/>
    public FrameworkElement? GetPage(Type pageType)
    {
        if (!typeof(FrameworkElement).IsAssignableFrom(pageType))
            throw new InvalidOperationException("The page should be a WPF control.");

        return serviceProvider.GetService(pageType) as FrameworkElement;
    }
}
