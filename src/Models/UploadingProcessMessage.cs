/*
 * Messenger message carrying the current UploadState of an upload.
 */
using CommunityToolkit.Mvvm.Messaging.Messages;

namespace PlayRoomClient.Models;

public class UploadingProcessMessage(UploadState value) : ValueChangedMessage<UploadState>(value);
