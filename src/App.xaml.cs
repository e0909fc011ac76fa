/*
 * Builds one generic host that owns the window, the pages, their view models and the services,
 * each registered as a singleton. The host is started when WPF raises Startup and is stopped and
 * disposed on Exit.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PlayRoomClient.Api;
using PlayRoomClient.Services;
using PlayRoomClient.ViewModels.Pages;
using PlayRoomClient.Views.Pages;
using PlayRoomClient.Views.Windows;
using Refit;
using Wpf.Ui;

namespace PlayRoomClient;

public partial class App
{
    // The content root is the program's folder, so appsettings.json is read from where
    // SettingsService.SaveSettings writes it.
    private static readonly IHost _host = Host
        .CreateDefaultBuilder()
        .UseContentRoot(FileService.GetBaseDirectory())
        .ConfigureServices((context, services) =>
        {
            // Started by _host.StartAsync in OnStartup and stopped by _host.StopAsync in OnExit.
            services.AddHostedService<ApplicationHostService>();

            services.AddSingleton<IPageService, PageService>();
            services.AddSingleton<INavigationService, NavigationService>();
            services.AddSingleton<ISnackbarService, SnackbarService>();
            // Resolving INavigationWindow creates the single MainWindow, which needs the
            // navigation and snackbar services above and HotKeyService below.
            services.AddSingleton<INavigationWindow, MainWindow>();

            // Each page and view model exists once per host, so any state they hold lasts for the
            // whole run.
            services.AddSingleton<DashboardPage>();
            services.AddSingleton<DashboardViewModel>();
            services.AddSingleton<SettingsPage>();
            services.AddSingleton<SettingsViewModel>();

            services.AddSingleton<SettingsService>();
            services.AddSingleton<FileService>();
            services.AddSingleton<CaptureService>();
            services.AddSingleton<HotKeyService>();
            services.AddSingleton<WindowService>();

            // The address is read when the client is made: a new one is used from the next start.
            services.AddRefitClient<IPlayRoomApi>()
                .ConfigureHttpClient((provider, client) =>
                    client.BaseAddress = new Uri(provider.GetRequiredService<SettingsService>().GetSettings().ApiUrl));
        })
        .Build();

    /// <summary>
    /// WPF's event signature forces async void, so an exception from StartAsync goes to the
    /// dispatcher rather than being returned.
    /// </summary>
    private async void OnStartup(object sender, StartupEventArgs e)
    {
        await _host.StartAsync();
    }

    private async void OnExit(object sender, ExitEventArgs e)
    {
        // Stopping before Dispose lets the hosted services run their stop logic while the services
        // they use still exist.
        await _host.StopAsync();
        _host.Dispose();
    }
}
