namespace PlayRoomClient.Api.Model;

public class UploadChunkResponse
{
    public UploadChunkData? Data { get; set; }
}

public class UploadChunkData
{
    /// <summary>
    /// The name under which the server keeps the file.
    /// </summary>
    public string? File { get; set; }
}
