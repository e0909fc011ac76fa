/*
 * Backup settings: an on/off switch and a folder that may be null.
 */
namespace PlayRoomClient.Models;

public class BackupSettings
{
    public bool IsEnabled { get; set; }

    public string? Folder { get; set; }
}
