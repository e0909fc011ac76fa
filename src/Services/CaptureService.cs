/*
 * Records the screen to an MP4 by running ffmpeg as a child process, and saves screenshots into
 * the same room folder. Start builds the command line from the saved settings and the chosen
 * display and audio devices, launches ffmpeg and waits for it to exit. Stop asks ffmpeg to quit
 * through its standard input. An error line on ffmpeg's error stream kills the process instead.
 * Both stop paths take one lock and clear the single process field.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using PlayRoomClient.Helpers;
using PlayRoomClient.Models;
using WindowsDisplayAPI;

namespace PlayRoomClient.Services;

public class CaptureService(ILogger<CaptureService> logger, SettingsService settingsService) : IDisposable
{
    private Process? _process;
    private readonly object _lockObj = new();

    /// <summary>
    /// Raised with a user-facing message when ffmpeg reports an error or fails to start, possibly
    /// on the thread that reads ffmpeg output.
    /// </summary>
    public event Action<string>? ErrorOccurred;

    public async Task Start(string id, RecordingOption options)
    {
        var settings = settingsService.GetSettings();

        // The video goes into the room folder, which is created if needed, and is named by room id
        // and local time to the second.
        var fileOutputPath = Path.Combine(FileService.GetOrCreateFileFolder(id), $"{id}_{DateTimeOffset.Now:yyyy-MM-dd-HHmmss}.mp4");

        var logFilePath = fileOutputPath + ".log";
        var arguments = BuildFfmpegCommand(fileOutputPath, options, settings);

        _process = new Process
        {
            EnableRaisingEvents = false,
            StartInfo = new ProcessStartInfo
            {
                FileName = FfmpegHelper.FfmpegPath,
                WorkingDirectory = FileService.GetBaseDirectory(),
                Arguments = arguments,
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
            }
        };

        // Each stderr line is appended to the log file, including the final null that marks end of
        // stream. Any line containing the word error, in any letter case, is treated as fatal.
        _process.ErrorDataReceived += (sender, e) =>
        {
            using (var writer = File.AppendText(logFilePath))
            {
                writer.WriteLine(e.Data);
            }

            if (e.Data != null && e.Data.Contains("Error", StringComparison.OrdinalIgnoreCase))
            {
                logger.LogCritical("Error in ffmpeg process.");
                ErrorOccurred?.Invoke("Сталася помилка під час запису. Перевірте або вимкніть аудіопристрої та спробуйте ще раз.");
                StopProcess();
            }
        };

        try
        {
            logger.LogInformation("Start capturing ffmpeg {arguments}", arguments);

            _process.Start();
            _process.BeginErrorReadLine();

            // Waiting on a pool thread keeps the caller free. The task completes only when ffmpeg
            // exits or is killed.
            await Task.Run(() => _process.WaitForExit());

            // _process may already be null here because Stop or StopProcess disposes and clears it
            // while this method waits; the exit code is then unknown and not reported.
            var processExitCode = _process?.ExitCode;
            if (processExitCode is not null and not 0)
            {
                Console.WriteLine("The command ended with an error.");
            }
        }
        catch (Exception ex)
        {
            ErrorOccurred?.Invoke(ex.Message);
            logger.LogError(ex, "Error during start ffmpeg process.");
        }
    }

    /// <summary>
    /// Fills the placeholders of the configured argument template and puts the audio inputs in
    /// front of it. The result is audio inputs, then the optional mix filter, then the template
    /// arguments, then the quoted output path. For a display at (1920, 0) sized 2560x1440, the
    /// template receives -offset_x 1920 -offset_y 0 and -video_size 2560x1440.
    /// </summary>
    private string BuildFfmpegCommand(string fileOutputPath, RecordingOption options, ApplicationSettings settings)
    {
        if (options.MicrophoneVolume is < 0 or > 100)
            throw new ArgumentOutOfRangeException(nameof(options.MicrophoneVolume), "Volume must be between 0 and 100.");

        var display = options.Display.CurrentSetting;

        var offset = $"-offset_x {display.Position.X} -offset_y {display.Position.Y}";
        var videoSize = $"-video_size {display.Resolution.Width}x{display.Resolution.Height}";
        var scale = settings.Record.VideoResolution == VideoResolution.P720 ? "-vf scale=1280:720" : "";

        var ffmpegArguments = settings.Ffmpeg.Arguments.Replace("#OFFSET#", offset)
            .Replace("#VIDEO_SIZE#", videoSize)
            .Replace("#VIDEO_QUALITY#", $"-crf {settings.Record.VideoQuality}")
            .Replace("#VIDEO_SCALE#", scale);

        var volume = options.MicrophoneVolume / 100.0;
        var micAndAmixParams = " ";

        if (!string.IsNullOrEmpty(options.MicrophoneDeviceId))
        {
            micAndAmixParams += $"-f dshow -i audio=\"{EscapeArgument(options.MicrophoneDeviceId)}\" ";
        }

        if (!string.IsNullOrEmpty(options.SpeakerDeviceId))
        {
            micAndAmixParams += $"-f dshow -i audio=\"{EscapeArgument(options.SpeakerDeviceId)}\" ";
        }

        // The microphone input is added first, so it is input 0 and gets the volume filter before
        // the two inputs are mixed. With only one device no filter is added, so the volume setting
        // has no effect. A volume of 75 gives 0.75, formatted with the invariant culture so the
        // decimal separator is always a period.
        if (!string.IsNullOrEmpty(options.MicrophoneDeviceId) && !string.IsNullOrEmpty(options.SpeakerDeviceId))
        {
            micAndAmixParams += $"-filter_complex \"[0:a]volume={volume.ToString(System.Globalization.CultureInfo.InvariantCulture)}[a0];[1:a][a0]amix=inputs=2\" ";
        }

        micAndAmixParams += ffmpegArguments;
        micAndAmixParams += " \"" + fileOutputPath + "\"";

        return micAndAmixParams;
    }

    /// <summary>
    /// Escapes double quotes so a device name cannot end the quoted audio= value early.
    /// </summary>
    private static string EscapeArgument(string value)
    {
        return value.Replace("\"", "\\\"");
    }

    public void SaveScreenshot(string id)
    {
        var screenshotFilePath = Path.Combine(FileService.GetFileFolder(id), $"{id}_{DateTimeOffset.Now:yyyy-MM-dd-HHmmss}.jpeg");

        ImageHelper.CaptureScreenshot(screenshotFilePath, System.Drawing.Imaging.ImageFormat.Jpeg);
    }

    public void Stop()
    {
        lock (_lockObj)
        {
            if (_process == null || _process.HasExited)
            {
                return;
            }

            // Sending q on standard input is ffmpeg's own request to stop, which lets it finish
            // the file instead of being killed.
            var q = "q"u8.ToArray();

            try
            {
                _process.StandardInput.BaseStream.Write(q, 0, 1);

                _process.StandardInput.BaseStream.Flush();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during stop ffmpeg process.");
            }
            finally
            {
                DisposeProcess();
            }
        }
    }

    /// <summary>
    /// Called from the error handler. It kills ffmpeg under the same lock as Stop, so the two
    /// cannot dispose the process at once.
    /// </summary>
    private void StopProcess()
    {
        lock (_lockObj)
        {
            if (_process == null || _process.HasExited)
            {
                return;
            }

            try
            {
                _process.Kill();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error during kill ffmpeg process.");
            }
            finally
            {
                DisposeProcess();
            }
        }
    }

    public void Dispose()
    {
        Stop();
    }

    private void DisposeProcess()
    {
        _process?.Dispose();
        _process = null;
    }
}
