namespace PlayRoomClient.Models;

public class AudioDevice
{
    public string Name { get; set; } = "";

    /// <summary>
    /// What ffmpeg's dshow input takes after "audio=".
    /// </summary>
    public string DeviceId { get; set; } = "";
}
