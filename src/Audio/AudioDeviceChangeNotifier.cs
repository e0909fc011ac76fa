using System.Windows;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;

namespace PlayRoomClient.Audio;

/// <summary>
/// Raises its events on the UI thread when Windows reports that an audio device was added or
/// removed, or that a default device changed.
/// </summary>
public class AudioDeviceChangeNotifier : IMMNotificationClient, IDisposable
{
    private readonly MMDeviceEnumerator _deviceEnumerator = new();
    private readonly Dispatcher _dispatcher = Application.Current.Dispatcher;

    public event Action<DataFlow, Role, string>? DefaultDeviceChanged;
    public event Action<string>? DeviceAdded;
    public event Action<string>? DeviceRemoved;

    public AudioDeviceChangeNotifier()
    {
        _deviceEnumerator.RegisterEndpointNotificationCallback(this);
    }

    // Windows calls these on its own thread and must not be kept waiting, so the events are
    // queued to the UI thread rather than invoked there.
    public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
    {
        _dispatcher.BeginInvoke(() => DefaultDeviceChanged?.Invoke(flow, role, defaultDeviceId));
    }

    public void OnDeviceAdded(string pwstrDeviceId)
    {
        _dispatcher.BeginInvoke(() => DeviceAdded?.Invoke(pwstrDeviceId));
    }

    public void OnDeviceRemoved(string deviceId)
    {
        _dispatcher.BeginInvoke(() => DeviceRemoved?.Invoke(deviceId));
    }

    public void OnDeviceStateChanged(string deviceId, DeviceState newState)
    {
    }

    public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
    {
    }

    public void Dispose()
    {
        _deviceEnumerator.UnregisterEndpointNotificationCallback(this);
        _deviceEnumerator.Dispose();
    }
}
