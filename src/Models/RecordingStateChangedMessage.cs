/*
 * Messenger message carrying the RecordingState that a recording has just moved to.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PlayRoomClient.Models;

public class RecordingStateChangedMessage(RecordingState value) : ValueChangedMessage<RecordingState>(value);
