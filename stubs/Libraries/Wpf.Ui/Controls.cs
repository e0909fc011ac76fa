// Stand-in for the controls of Wpf.Ui (package WPF-UI), which no registry here serves. Only the
// members that PlayRoomClient calls; the icons are glyphs of Windows' Segoe MDL2 Assets font.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Wpf.Ui.Controls;

public interface INavigationAware
{
    void OnNavigatedTo();

    void OnNavigatedFrom();
}

public enum ControlAppearance
{
    Danger
}

public enum SymbolRegular
{
    ErrorCircle20 = 0xE783,
    DismissCircle24 = 0xEB90
}

public class SymbolIcon : TextBlock
{
    public SymbolIcon(SymbolRegular symbol)
    {
        FontFamily = new FontFamily("Segoe MDL2 Assets");
        FontSize = 20;
        Text = char.ConvertFromUtf32((int)symbol);
    }
}

/// <summary>
/// Shows the last message with its title and icon, and hides it when its time is up.
/// </summary>
public class SnackbarPresenter : Border
{
    private readonly DispatcherTimer _timer = new();

    public SnackbarPresenter()
    {
        Visibility = Visibility.Collapsed;
        Padding = new Thickness(12);
        CornerRadius = new CornerRadius(4);
        _timer.Tick += (_, _) =>
        {
            _timer.Stop();
            Visibility = Visibility.Collapsed;
        };
    }

    public void Show(string title, string message, ControlAppearance appearance, SymbolIcon? icon, TimeSpan timeout)
    {
        Background = appearance == ControlAppearance.Danger ? Brushes.Firebrick : Brushes.DimGray;

        var text = new StackPanel();
        text.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
        text.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White });

        var content = new DockPanel();
        if (icon != null)
        {
            icon.Foreground = Brushes.White;
            icon.Margin = new Thickness(0, 0, 12, 0);
            content.Children.Add(icon);
        }
        content.Children.Add(text);
        Child = content;

        Visibility = Visibility.Visible;
        _timer.Stop();
        _timer.Interval = timeout;
        _timer.Start();
    }
}
