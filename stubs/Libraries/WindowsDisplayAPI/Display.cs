// Stand-in for the WindowsDisplayAPI library, which no registry here serves. Only the members that
// PlayRoomClient calls: the monitors attached to the desktop, each with its current position and
// resolution, read through user32's EnumDisplayDevices and EnumDisplaySettings.
using System.Drawing;
using System.Runtime.InteropServices;

namespace WindowsDisplayAPI;

public class Display
{
    private const int AttachedToDesktop = 0x1;
    private const int EnumCurrentSettings = -1;

    private Display(string displayName, DisplaySetting currentSetting)
    {
        DisplayName = displayName;
        CurrentSetting = currentSetting;
    }

    /// <summary>
    /// The device name, such as \\.\DISPLAY1.
    /// </summary>
    public string DisplayName { get; }

    /// <summary>
    /// In this stub the setting is read once, when GetDisplays runs, so a later change of
    /// resolution or position shows only after a new GetDisplays call. In WindowsDisplayAPI this
    /// property reads the current mode each time it is accessed.
    /// </summary>
    public DisplaySetting CurrentSetting { get; }

    public static IEnumerable<Display> GetDisplays()
    {
        var displays = new List<Display>();
        var device = new DisplayDevice { cb = Marshal.SizeOf<DisplayDevice>() };

        for (uint index = 0; EnumDisplayDevices(null, index, ref device, 0); index++)
        {
            var mode = new DevMode { dmSize = (short)Marshal.SizeOf<DevMode>() };
            if ((device.StateFlags & AttachedToDesktop) != 0 &&
                EnumDisplaySettings(device.DeviceName, EnumCurrentSettings, ref mode))
            {
                displays.Add(new Display(device.DeviceName, new DisplaySetting(
                    new Point(mode.dmPositionX, mode.dmPositionY),
                    new Size(mode.dmPelsWidth, mode.dmPelsHeight))));
            }

            device.cb = Marshal.SizeOf<DisplayDevice>();
        }

        return displays;
    }

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplayDevices(string? lpDevice, uint iDevNum, ref DisplayDevice lpDisplayDevice, uint dwFlags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DevMode lpDevMode);

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DisplayDevice
    {
        public int cb;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
        public int StateFlags;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DevMode
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
        public short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
        public int dmFields, dmPositionX, dmPositionY, dmDisplayOrientation, dmDisplayFixedOutput;
        public short dmColor, dmDuplex, dmYResolution, dmTTOption, dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel, dmPelsWidth, dmPelsHeight, dmDisplayFlags, dmDisplayFrequency;
        public int dmICMMethod, dmICMIntent, dmMediaType, dmDitherType, dmReserved1, dmReserved2, dmPanningWidth, dmPanningHeight;
    }
}

public class DisplaySetting(Point position, Size resolution)
{
    public Point Position { get; } = position;

    public Size Resolution { get; } = resolution;
}
