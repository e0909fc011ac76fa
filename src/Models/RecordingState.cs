/*
 * Where a recording stands: stopped, running or paused.
 */
namespace PlayRoomClient.Models;

public enum RecordingState
{
    Stopped,
    Recording,
    Paused
}
