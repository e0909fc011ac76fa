/*
 * Choices for one recording: the monitor, optional microphone and speaker device ids, and the
 * microphone volume.
 */
using WindowsDisplayAPI;

namespace PlayRoomClient.Models;

public class RecordingOption
{
    public Display Display { get; set; } = null!;

    public string? MicrophoneDeviceId { get; set; }

    public string? SpeakerDeviceId { get; set; }

    /// <summary>
    /// 0-100.
    /// </summary>
    public int MicrophoneVolume { get; set; }
}
