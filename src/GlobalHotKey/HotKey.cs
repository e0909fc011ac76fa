/*
 * A hotkey as a key plus modifiers, compared by value.
 */
using System.Windows.Input;

namespace PlayRoomClient.GlobalHotKey;

public record HotKey(Key Key, ModifierKeys Modifiers);
