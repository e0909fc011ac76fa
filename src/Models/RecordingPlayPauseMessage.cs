namespace PlayRoomClient.Models;

/// <summary>
/// The pause/play hotkey was pressed.
/// </summary>
public class RecordingPlayPauseMessage;
