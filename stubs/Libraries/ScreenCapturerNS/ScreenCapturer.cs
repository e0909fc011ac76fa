// Stand-in for the ScreenCapturer library, which no registry here serves. Only the members that
// PlayRoomClient calls: a background thread copies the chosen monitor from the screen about ten
// times a second and hands each frame to the callback, until StopCapture.
using System.Drawing;
using System.Drawing.Imaging;
using WindowsDisplayAPI;

namespace ScreenCapturerNS;

public static class ScreenCapturer
{
    private static readonly TimeSpan FrameInterval = TimeSpan.FromMilliseconds(100);
    private static CancellationTokenSource? _capture;

    /// <summary>
    /// The monitor is the one at displayIndex in Display.GetDisplays(); every monitor is on one
    /// desktop here, so adapterIndex is not needed to find it.
    /// </summary>
    public static void StartCapture(Action<Bitmap> onScreenUpdated, int displayIndex = 0, int adapterIndex = 0)
    {
        var setting = Display.GetDisplays().ElementAt(displayIndex).CurrentSetting;
        var capture = new CancellationTokenSource();
        Interlocked.Exchange(ref _capture, capture)?.Cancel();

        new Thread(() =>
        {
            while (!capture.IsCancellationRequested)
            {
                using (var bitmap = new Bitmap(setting.Resolution.Width, setting.Resolution.Height, PixelFormat.Format32bppArgb))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen(setting.Position, Point.Empty, setting.Resolution);
                    }

                    onScreenUpdated(bitmap);
                }

                capture.Token.WaitHandle.WaitOne(FrameInterval);
            }
        }) { IsBackground = true }.Start();
    }

    public static void StopCapture()
    {
        _capture?.Cancel();
    }
}
