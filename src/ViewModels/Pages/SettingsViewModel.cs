/*
 * Backs the settings page. Each navigation to the page reloads the saved settings. The save
 * command validates the two hotkeys, writes the settings, announces a hotkey change and returns to
 * the dashboard. The folder command picks the backup folder with a system dialog.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Win32;
using PlayRoomClient.Models;
using PlayRoomClient.Services;
using PlayRoomClient.Views.Pages;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace PlayRoomClient.ViewModels.Pages;

public partial class SettingsViewModel : ObservableObject, INavigationAware
{
    private readonly INavigationService _navigationService;
    private readonly ISnackbarService _snackbarService;
    private readonly SettingsService _settingsService;

    /// <summary>
    /// Hotkeys are edited in these separate properties and copied into Settings only on save, so
    /// the pair can be checked first.
    /// </summary>
    [ObservableProperty]
    private System.Windows.Input.Key _selectedMinimizeHotkey;

    [ObservableProperty]
    private System.Windows.Input.Key _selectedPausePlayHotkey;

    [ObservableProperty]
    private ApplicationSettings _settings;

    /// <summary>
    /// Two fixed server endpoints offered for selection.
    /// </summary>
    public ObservableCollection<ApiEndpoint> Endpoints { get; } = new();
    public List<System.Windows.Input.Key> AvailableKeys { get; }

    public SettingsViewModel(INavigationService navigationService, ISnackbarService snackbarService, SettingsService settingsService)
    {
        _navigationService = navigationService;
        _snackbarService = snackbarService;
        _settingsService = settingsService;

        AvailableKeys = GetAvailableKeys();

        Endpoints.Add(new ApiEndpoint { DisplayName = "promo.fentavan.example", FullUrl = "https://promo.fentavan.example/api/v1" });
        Endpoints.Add(new ApiEndpoint { DisplayName = "my.fentavan.example", FullUrl = "https://my.fentavan.example/api/v1" });
    }

    [RelayCommand]
    private void SaveSettings()
    {
        var hotkeyChanged = false;
        // The equal-keys check runs only when a hotkey changed. When neither changed, saving skips
        // the check and sends no hotkey message.
        if (Settings.Hotkey.Minimize != SelectedMinimizeHotkey || Settings.Hotkey.PausePlay != SelectedPausePlayHotkey)
        {
            if (SelectedMinimizeHotkey == SelectedPausePlayHotkey)
            {
                _snackbarService.Show("Помилка", "Клавіші не можуть бути однакові!", ControlAppearance.Danger, new SymbolIcon(SymbolRegular.DismissCircle24), TimeSpan.FromSeconds(5));
                return;
            }

            Settings.Hotkey.Minimize = SelectedMinimizeHotkey;
            Settings.Hotkey.PausePlay = SelectedPausePlayHotkey;
            hotkeyChanged = true;
        }

        _settingsService.SaveSettings(Settings);

        if (hotkeyChanged)
        {
            WeakReferenceMessenger.Default.Send(new HotkeysUpdatedMessage());
        }

        _navigationService.Navigate(typeof(DashboardPage));
    }

    [RelayCommand]
    private void SelectFolder()
    {
        var folderDialog = new OpenFolderDialog
        {
            InitialDirectory = ""
        };

        var result = folderDialog.ShowDialog();

        if (result != true)
            return;

        var folderPath = folderDialog.FolderName;

        if (string.IsNullOrEmpty(folderPath))
            return;

        Settings.Backup.Folder = folderPath;

        // Settings is changed in place, so the change notification is raised by hand for bindings
        // to pick up the new folder.
        OnPropertyChanged(nameof(Settings));
    }

    public void OnNavigatedTo()
    {
        InitializeViewModel();
    }

    public void OnNavigatedFrom()
    {
    }

    /// <summary>
    /// Reloading on each visit discards unsaved edits. A stored key outside AvailableKeys yields
    /// FirstOrDefault's default, Key.None.
    /// </summary>
    private void InitializeViewModel()
    {
        Settings = _settingsService.GetSettings();
        SelectedMinimizeHotkey = AvailableKeys.FirstOrDefault(k => k == Settings.Hotkey.Minimize);
        SelectedPausePlayHotkey = AvailableKeys.FirstOrDefault(k => k == Settings.Hotkey.PausePlay);
    }

    private List<System.Windows.Input.Key> GetAvailableKeys()
    {
        var allKeys = Enum.GetValues(typeof(System.Windows.Input.Key)).Cast<System.Windows.Input.Key>();
        // In the Key enum, D0 to Z covers the digits 0 to 9 and the letters A to Z, 36 keys in
        // all.
        var numAndLetterKeys = allKeys.Where(k => k >= System.Windows.Input.Key.D0 && k <= System.Windows.Input.Key.Z);

        return numAndLetterKeys.ToList();
    }
}
