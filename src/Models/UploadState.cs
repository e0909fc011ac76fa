/*
 * Progress of one file upload, with a flag for failure.
 */
namespace PlayRoomClient.Models;

public class UploadState
{
    public string FileName { get; set; } = "";

    /// <summary>
    /// 0-100.
    /// </summary>
    public double Progress { get; set; }

    public bool HasError { get; set; }
}
