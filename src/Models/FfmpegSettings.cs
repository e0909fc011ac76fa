namespace PlayRoomClient.Models;

public class FfmpegSettings
{
    /// <summary>
    /// Template of ffmpeg's video arguments with the placeholders #OFFSET#, #VIDEO_SIZE#,
    /// #VIDEO_QUALITY# and #VIDEO_SCALE#.
    /// </summary>
    public string Arguments { get; set; } = "";
}
