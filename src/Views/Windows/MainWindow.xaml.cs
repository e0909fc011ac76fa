/*
 * The main window hands its content control to navigation and its snackbar area to the snackbar
 * service. It registers the hotkeys at construction and again on each HotkeysUpdatedMessage. Its
 * two buttons navigate to the dashboard and settings pages.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using PlayRoomClient.Models;
using PlayRoomClient.Services;
using PlayRoomClient.Views.Pages;
using Wpf.Ui;

namespace PlayRoomClient.Views.Windows;

public partial class MainWindow : INavigationWindow
{
    private readonly INavigationService _navigationService;

    public MainWindow(INavigationService navigationService, ISnackbarService snackbarService, HotKeyService hotKeyService)
    {
        _navigationService = navigationService;

        // InitializeComponent must run first, because RootContent and RootSnackbar are null until
        // it does.
        InitializeComponent();

        navigationService.SetNavigationControl(RootContent);
        snackbarService.SetSnackbarPresenter(RootSnackbar);

        hotKeyService.Register();
        // Sent after the settings were saved with other keys.
        WeakReferenceMessenger.Default.Register<HotkeysUpdatedMessage>(this, (_, _) => hotKeyService.Register());
    }

    public bool Navigate(Type pageType) => _navigationService.Navigate(pageType);

    public void ShowWindow() => Show();

    private void OnDashboardClick(object sender, RoutedEventArgs e) => Navigate(typeof(DashboardPage));

    private void OnSettingsClick(object sender, RoutedEventArgs e) => Navigate(typeof(SettingsPage));
}
