namespace PlayRoomClient.Models;

public class RecordSettings
{
    public VideoResolution VideoResolution { get; set; }

    /// <summary>
    /// ffmpeg's -crf: lower is better quality and a larger file.
    /// </summary>
    public int VideoQuality { get; set; }
}
