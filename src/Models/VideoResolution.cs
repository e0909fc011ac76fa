namespace PlayRoomClient.Models;

public enum VideoResolution
{
    /// <summary>
    /// The monitor's own resolution, not scaled.
    /// </summary>
    Original,
    P720
}
