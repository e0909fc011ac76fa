/*
 * Registers two global hotkeys from the saved settings, each pressed together with Ctrl+Alt+Shift.
 * One toggles the main window's state and the other broadcasts a recording play/pause message.
 */
using PlayRoomClient.GlobalHotKey;
using PlayRoomClient.Models;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows;
using System.Windows.Input;

namespace PlayRoomClient.Services;

public class HotKeyService(SettingsService settingsService, WindowService windowService) : IDisposable
{
    private HotKeyManager? _hotKeyManager;

    public void Register()
    {
        // Replacing the manager drops the previous one and its handler, so Register can run again
        // after settings change.
        _hotKeyManager?.Dispose();
        _hotKeyManager = null;
        _hotKeyManager = new HotKeyManager();

        var settings = settingsService.GetSettings();
        var minimizeKey = settings.Hotkey.Minimize;
        var pausePlayKey = settings.Hotkey.PausePlay;

        _hotKeyManager.Register(minimizeKey, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift);
        _hotKeyManager.Register(pausePlayKey, ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift);
        _hotKeyManager.KeyPressed += (sender, args) =>
        {
            // Both keys are captured at registration. If they are equal, only the minimize action
            // runs.
            if (args.HotKey.Key == minimizeKey)
            {
                windowService.ToggleWindowState();
                return;
            }

            if (args.HotKey.Key == pausePlayKey)
            {
                WeakReferenceMessenger.Default.Send(new RecordingPlayPauseMessage());
            }
        };
    }

    public void Dispose()
    {
        _hotKeyManager?.Dispose();
    }
}
