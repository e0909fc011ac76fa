using System.Windows.Input;

namespace PlayRoomClient.Models;

/// <summary>
/// Keys pressed together with Ctrl+Alt+Shift.
/// </summary>
public class HotkeySettings
{
    public Key Minimize { get; set; }

    public Key PausePlay { get; set; }
}
