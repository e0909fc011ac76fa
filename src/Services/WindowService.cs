using System.Windows;

namespace PlayRoomClient.Services;

public class WindowService
{
    /// <summary>
    /// Minimizes the main window, or restores it and brings it to the front when it is minimized.
    /// </summary>
    public void ToggleWindowState()
    {
        var window = Application.Current.MainWindow;
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
            window.Activate();
            return;
        }

        window.WindowState = WindowState.Minimized;
    }
}
