namespace PlayRoomClient.Models;

/// <summary>
/// The "ApplicationSettings" section of appsettings.json.
/// </summary>
public class ApplicationSettings
{
    public RecordSettings Record { get; set; } = new();

    public FfmpegSettings Ffmpeg { get; set; } = new();

    public HotkeySettings Hotkey { get; set; } = new();

    public BackupSettings Backup { get; set; } = new();

    /// <summary>
    /// Base address of the room server API, such as https://my.fentavan.example/api/v1.
    /// </summary>
    public string ApiUrl { get; set; } = "";
}
