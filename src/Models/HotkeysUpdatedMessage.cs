namespace PlayRoomClient.Models;

/// <summary>
/// The hotkeys were saved with other keys and must be registered again.
/// </summary>
public class HotkeysUpdatedMessage;
