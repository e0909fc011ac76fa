using PlayRoomClient.Api.Model;
using Refit;

namespace PlayRoomClient.Api;

/// <summary>
/// The room server; its base address is ApplicationSettings.ApiUrl.
/// </summary>
public interface IPlayRoomApi
{
    [Get("/rooms/{id}")]
    Task<ApiResponse<RoomResponse>> GetRoom(string id);

    /// <summary>
    /// Sends one chunk of a file; the server writes it at chunkNumber * chunkSize.
    /// </summary>
    [Multipart]
    [Post("/rooms/{roomId}/upload")]
    Task<ApiResponse<UploadChunkResponse>> UploadFileChunk(string roomId, int chunkNumber, int totalChunks, int chunkSize,
        string fileName, [AliasAs("file")] ByteArrayPart file, CancellationToken token);
}
