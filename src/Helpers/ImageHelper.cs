/*
 * Image helpers over System.Drawing. One saves the whole virtual desktop to a file, and the other
 * copies a GDI+ bitmap's pixels into a WPF WriteableBitmap.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

namespace PlayRoomClient.Helpers;

public static class ImageHelper
{
    /// <summary>
    /// GetSystemMetrics indices for the virtual screen's left edge, top edge, width and height.
    /// </summary>
    private const int SmXVirtualScreen = 76;
    private const int SmYVirtualScreen = 77;
    private const int SmCxVirtualScreen = 78;
    private const int SmCyVirtualScreen = 79;

    /// <summary>
    /// Saves what all monitors show at once.
    /// </summary>
    public static void CaptureScreenshot(string path, ImageFormat format)
    {
        // The left and top edges are negative when a monitor sits left of or above the primary
        // one. For example, the left edge is -1920 for such a screen, and the copy starting there
        // lands at 0,0 in the bitmap.
        var left = GetSystemMetrics(SmXVirtualScreen);
        var top = GetSystemMetrics(SmYVirtualScreen);

        // Spans all monitors, for example 3840 by 1080 for two 1920 by 1080 screens side by side.
        using var bitmap = new Bitmap(GetSystemMetrics(SmCxVirtualScreen), GetSystemMetrics(SmCyVirtualScreen));
        using (var graphics = Graphics.FromImage(bitmap))
        {
            graphics.CopyFromScreen(left, top, 0, 0, bitmap.Size);
        }

        bitmap.Save(path, format);
    }

    /// <summary>
    /// The target must have the bitmap's size and a 32-bit BGRA format.
    /// </summary>
    public static void CopyDataFromBitmapTo(this Bitmap bitmap, WriteableBitmap target)
    {
        // Format32bppArgb yields bytes in B, G, R, A order, which matches WPF's Bgra32.
        var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly,
            System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        try
        {
            // For example, a width of 1920 at 4 bytes per pixel gives a stride of 7680, which is
            // 8,294,400 bytes for 1080 rows.
            target.WritePixels(new Int32Rect(0, 0, data.Width, data.Height), data.Scan0, data.Stride * data.Height, data.Stride);
        }
        finally
        {
            // Unlocking in finally keeps the bitmap from staying locked if WritePixels throws.
            bitmap.UnlockBits(data);
        }
    }

    [DllImport("user32.dll")]
    private static extern int GetSystemMetrics(int index);
}
