/*
 * Locates per-room recording folders and uploads their MP4 and JPEG files to the server in 1 MiB
 * chunks. UploadRoomFiles walks a room folder and passes each file to UploadFileAsync. That method
 * resumes from a byte count saved in a side file with the .upload suffix and reports progress
 * through the weak reference messenger. After a successful upload the file is moved to the backup
 * folder or deleted. A failed upload leaves the file and its progress file in place.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using PlayRoomClient.Api;
using PlayRoomClient.Api.Model;
using PlayRoomClient.Helpers;
using PlayRoomClient.Models;
using Refit;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace PlayRoomClient.Services;

public class FileService(ILogger<FileService> logger, IPlayRoomApi api)
{
    private const string UploadFileSuffix = ".upload";
    /// <summary>
    /// 1,048,576 bytes. It is both the read size and the chunk size sent to the server.
    /// </summary>
    public const int ChunkSize = 1024 * 1024;

    public bool IsUploading { get; private set; }

    public static string GetBaseDirectory()
    {
        return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
    }

    public static string GetFileFolder(string id)
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "FentaVan",
            id);
    }

    public static string GetDataFolder()
    {
        return Path.Combine(GetBaseDirectory(), "Data");
    }

    public static string GetOrCreateFileFolder(string id)
    {
        var folderPath = GetFileFolder(id);

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }

        return folderPath;
    }

    public async Task UploadRoomFiles(string roomId, BackupSettings backupSettings, ISnackbarService snackbarService, CancellationToken token)
    {
        IsUploading = true;

        logger.LogInformation("Start upload {roomId} {@Settings}", roomId, backupSettings);

        var directoryInfo = new DirectoryInfo(GetFileFolder(roomId));
        // The extension comparison is ordinal and case-sensitive, so only lower-case .mp4 and
        // .jpeg files are picked up. The .upload and .log files are ignored.
        var files = directoryInfo.GetFiles("*.*")
            .Where(s => s.Extension == ".mp4" || s.Extension == ".jpeg");

        foreach (var fileInfo in files)
        {
            // Each file is handled on its own: a failed or throwing upload is reported or logged
            // and the loop goes on. Cancellation ends the whole run.
            try
            {
                var videoFileName = await UploadFileAsync(roomId, fileInfo, token);

                if (string.IsNullOrEmpty(videoFileName))
                {
                    // The snackbar is shown through the dispatcher because, after an await, this
                    // code may be running off the UI thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        snackbarService.Show(
                            "Помилка",
                            $"Помилка під час завантаження файлу '{fileInfo.Name}' на сервер.",
                            ControlAppearance.Danger,
                            new SymbolIcon(SymbolRegular.DismissCircle24),
                            TimeSpan.FromSeconds(5));
                    });
                }
                else
                {
                    PostProcessFile(fileInfo, backupSettings);
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                break;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during upload file.");
            }
        }

        logger.LogInformation("Finished upload {roomId}", roomId);

        IsUploading = false;
    }

    /// <summary>
    /// With backup enabled and a folder set, the uploaded file is moved there under the same name.
    /// Otherwise it is deleted.
    /// </summary>
    private void PostProcessFile(FileInfo fileInfo, BackupSettings backupSettings)
    {
        if (backupSettings.IsEnabled && !string.IsNullOrEmpty(backupSettings.Folder))
        {
            // Backup the file
            var backupFolder = backupSettings.Folder;
            var backupPath = Path.Combine(backupFolder, fileInfo.Name);
            fileInfo.MoveTo(backupPath);
            return;
        }
        File.Delete(fileInfo.FullName);
    }

    /// <summary>
    /// Returns the server file name from the last chunk response, or null when a chunk is rejected.
    /// A 2,621,440-byte file gives totalChunks 3: chunks 0 and 1 carry 1,048,576 bytes each and
    /// chunk 2 carries 524,288. If an earlier run saved 2,097,152, reading starts at that offset
    /// with chunkNumber 2.
    /// </summary>
    private async Task<string> UploadFileAsync(string roomId, FileInfo fileInfo, CancellationToken token)
    {
        logger.LogDebug("Uploading {Name}", fileInfo.Name);
        var totalBytes = fileInfo.Length;
        var uploadedBytes = LoadProgress(fileInfo.FullName);

        await using var fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read);

        var buffer = ArrayPool<byte>.Shared.Rent(ChunkSize);
        try
        {
            fileStream.Seek(uploadedBytes, SeekOrigin.Begin);

            var chunkNumber = (int)(uploadedBytes / ChunkSize);
            var totalChunks = (int)Math.Ceiling(totalBytes / (double)ChunkSize);
            string? lastFileName = null;

            while (uploadedBytes < totalBytes)
            {
                var bytesRead = await fileStream.ReadAsync(buffer.AsMemory(0, ChunkSize), token);
                if (bytesRead == 0) break;

                ApiResponse<UploadChunkResponse> response;
                // A full chunk sends the pooled buffer as is. A shorter last chunk is copied to an
                // array of exactly bytesRead bytes.
                if (bytesRead == ChunkSize)
                {
                    response = await api.UploadFileChunk(roomId, chunkNumber, totalChunks, ChunkSize, fileInfo.Name, new ByteArrayPart(buffer, fileInfo.Name), token);
                }
                else
                {
                    var bytes = new Memory<byte>(buffer, 0, bytesRead);
                    response = await api.UploadFileChunk(roomId, chunkNumber, totalChunks, ChunkSize, fileInfo.Name, new ByteArrayPart(bytes.ToArray(), fileInfo.Name), token);
                }

                if (!response.IsSuccessStatusCode)
                {
                    RaiseUploadProgressChanged(fileInfo.Name, uploadedBytes, totalBytes, hasError: true);
                    return null; // Upload failed
                }
                lastFileName = response.Content?.Data?.File;

                uploadedBytes += bytesRead;
                // Progress is saved after every accepted chunk, so an interrupted upload resumes
                // at the next chunk boundary.
                SaveProgress(uploadedBytes, fileInfo.FullName);

                RaiseUploadProgressChanged(fileInfo.Name, uploadedBytes, totalBytes);

                chunkNumber++;
            }

            // Once all bytes are sent the progress file is removed, so the same path later starts
            // from zero.
            File.Delete(fileInfo.FullName + UploadFileSuffix);

            return lastFileName;
        }
        finally
        {
            // Release the buffer back to the pool
            ArrayPool<byte>.Shared.Return(buffer);
        }
    }

    private static void RaiseUploadProgressChanged(string fileName, long uploadedBytes, long totalBytes, bool hasError = false)
    {
        // The percentage of the file sent. For example, 2,097,152 of 2,621,440 bytes gives 80.
        var progress = uploadedBytes / (double)totalBytes * 100;
        var uploadState = new UploadState { FileName = fileName, Progress = progress, HasError = hasError };

        WeakReferenceMessenger.Default.Send(new UploadingProcessMessage(uploadState));
    }

    private void SaveProgress(long uploadedBytes, string filePath)
    {
        var progressFilePath = filePath + UploadFileSuffix;
        File.WriteAllText(progressFilePath, uploadedBytes.ToString());
    }

    private long LoadProgress(string filePath)
    {
        var progressFilePath = filePath + UploadFileSuffix;
        if (File.Exists(progressFilePath))
        {
            // A missing or unparsable progress file means starting from byte 0.
            return long.TryParse(File.ReadAllText(progressFilePath), out var progress) ? progress : 0;
        }
        return 0;
    }

    /// <summary>
    /// For each subdirectory of the Data folder, adds the directory's full path once if it holds at
    /// least one MP4 or JPEG file.
    /// </summary>
    private static ISet<string> GetNotUploadedRoomIds()
    {
        var roomIds = new HashSet<string>();
        var directoryPath = GetDataFolder();
        var fileExtensions = new[] { ".mp4", ".jpeg" };

        if (Directory.Exists(directoryPath))
        {
            var directories =
                Directory.GetDirectories(directoryPath, "*", SearchOption.TopDirectoryOnly);
            foreach (var directory in directories)
            {
                var files = Directory.GetFiles(directory);
                foreach (var file in files)
                {
                    var fileExtension = Path.GetExtension(file).ToLower();
                    if (Array.Exists(fileExtensions, ext =>
                            ext.Equals(fileExtension, StringComparison.OrdinalIgnoreCase)))
                    {
                        roomIds.Add(directory);
                        break;
                    }
                }
            }
        }

        return roomIds;
    }
}
