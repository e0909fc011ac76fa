using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;

namespace PlayRoomClient.GlobalHotKey;

/// <summary>
/// Registers system-wide hotkeys with Windows and raises KeyPressed on the UI thread, which must
/// be the thread that creates it.
/// </summary>
public class HotKeyManager : IDisposable
{
    private const int WmHotKey = 0x0312;
    private static readonly IntPtr HwndMessage = new(-3);

    private readonly HwndSource _source;
    private int _lastId;

    public event EventHandler<KeyPressedEventArgs>? KeyPressed;

    public HotKeyManager()
    {
        // A message-only window receives WM_HOTKEY for the keys registered on it.
        _source = new HwndSource(new HwndSourceParameters(nameof(HotKeyManager)) { ParentWindow = HwndMessage });
        _source.AddHook(WndProc);
    }

    /// <summary>
    /// A key that another program holds already is not registered, and does nothing here.
    /// </summary>
    public void Register(Key key, ModifierKeys modifiers)
    {
        // ModifierKeys has the values of RegisterHotKey's MOD_ALT, MOD_CONTROL, MOD_SHIFT and MOD_WIN.
        RegisterHotKey(_source.Handle, ++_lastId, (uint)modifiers, (uint)KeyInterop.VirtualKeyFromKey(key));
    }

    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WmHotKey)
        {
            // The low word holds the modifiers, the high word the virtual key.
            var value = lParam.ToInt64();
            var hotKey = new HotKey(KeyInterop.KeyFromVirtualKey((int)(value >> 16) & 0xFFFF), (ModifierKeys)(value & 0xFFFF));
            KeyPressed?.Invoke(this, new KeyPressedEventArgs(hotKey));
            handled = true;
        }

        return IntPtr.Zero;
    }

    public void Dispose()
    {
        for (var id = 1; id <= _lastId; id++)
        {
            UnregisterHotKey(_source.Handle, id);
        }

        _source.RemoveHook(WndProc);
        _source.Dispose();
    }

    [DllImport("user32.dll")]
    private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

    [DllImport("user32.dll")]
    private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
}
