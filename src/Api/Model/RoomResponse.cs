namespace PlayRoomClient.Api.Model;

/// <summary>
/// The room as the server returns it; the client only needs to know that it exists.
/// </summary>
public class RoomResponse;
