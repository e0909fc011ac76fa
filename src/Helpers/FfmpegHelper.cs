using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using PlayRoomClient.Models;
using PlayRoomClient.Services;

namespace PlayRoomClient.Helpers;

public static partial class FfmpegHelper
{
    /// <summary>
    /// ffmpeg.exe beside the program.
    /// </summary>
    public static string FfmpegPath => Path.Combine(FileService.GetBaseDirectory(), "ffmpeg.exe");

    /// <summary>
    /// Device lines such as [dshow @ 0000] "Microphone (USB)" (audio); older ffmpeg versions write
    /// no type and list the audio devices under "DirectShow audio devices" instead.
    /// </summary>
    [GeneratedRegex("""\]\s+"(?<name>[^"]+)"\s*(\((?<type>[^)]*)\))?\s*$""")]
    private static partial Regex DeviceLine();

    [GeneratedRegex("""Alternative name "(?<id>[^"]+)"\s*$""")]
    private static partial Regex AlternativeNameLine();

    /// <summary>
    /// The DirectShow audio devices that ffmpeg lists, each with the alternative name that
    /// ffmpeg's dshow input takes as its id.
    /// </summary>
    public static List<AudioDevice> GetAudioDevices()
    {
        using var process = Process.Start(new ProcessStartInfo
        {
            FileName = FfmpegPath,
            Arguments = "-hide_banner -list_devices true -f dshow -i dummy",
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardError = true,
            StandardErrorEncoding = Encoding.UTF8,
        })!;
        var output = process.StandardError.ReadToEnd();
        process.WaitForExit();

        var devices = new List<AudioDevice>();
        var isAudioSection = false;
        AudioDevice? lastDevice = null;

        foreach (var line in output.Split('\n'))
        {
            if (line.Contains("DirectShow audio devices"))
            {
                isAudioSection = true;
            }
            else if (line.Contains("DirectShow video devices"))
            {
                isAudioSection = false;
            }
            else if (AlternativeNameLine().Match(line) is { Success: true } alternative)
            {
                if (lastDevice != null)
                {
                    lastDevice.DeviceId = alternative.Groups["id"].Value;
                }
            }
            else if (DeviceLine().Match(line) is { Success: true } device)
            {
                var type = device.Groups["type"];
                var isAudio = type.Success ? type.Value.Contains("audio") : isAudioSection;
                var name = device.Groups["name"].Value;

                lastDevice = isAudio ? new AudioDevice { Name = name, DeviceId = name } : null;
                if (lastDevice != null)
                {
                    devices.Add(lastDevice);
                }
            }
        }

        return devices;
    }
}
