/*
 * Carries the hotkey that Windows reported to KeyPressed handlers.
 */
namespace PlayRoomClient.GlobalHotKey;

public class KeyPressedEventArgs(HotKey hotKey) : EventArgs
{
    public HotKey HotKey { get; } = hotKey;
}
