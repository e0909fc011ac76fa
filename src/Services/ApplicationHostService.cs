/*
 * Runs as a hosted service. On start it shows the navigation window resolved from the service
 * provider and opens the dashboard page. Stopping does nothing.
 */
using Microsoft.Extensions.Hosting;
using PlayRoomClient.Views.Pages;
using PlayRoomClient.Views.Windows;
using System.Windows;
using Wpf.Ui;

namespace PlayRoomClient.Services;

public class ApplicationHostService(IServiceProvider serviceProvider) : IHostedService
{
    private INavigationWindow _navigationWindow;

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        await HandleActivationAsync();
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await Task.CompletedTask;
    }

    private async Task HandleActivationAsync()
    {
        // The check stops a second main window from opening if one already exists.
        if (!Application.Current.Windows.OfType<MainWindow>().Any())
        {
            _navigationWindow = (serviceProvider.GetService(typeof(INavigationWindow)) as INavigationWindow)!;
            _navigationWindow!.ShowWindow();

            _navigationWindow.Navigate(typeof(DashboardPage));
        }

        await Task.CompletedTask;
    }
}
