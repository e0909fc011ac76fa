/*
 * Drives the recording dashboard: the user picks a monitor and audio devices, checks a room id
 * against the API, then starts, pauses, resumes and stops a capture through CaptureService, and
 * the finished files go to FileService for upload. A live screen preview from ScreenCapturer runs
 * while the page is shown and no recording is active, and a version counter lets only the newest
 * delayed preview start actually begin capturing. RecordingState drives the recording flags and
 * command availability, and every assignment to it is broadcast through WeakReferenceMessenger.
 * Play/pause and upload progress arrive as messenger messages, and capture errors arrive as an
 * event. The play/pause and error handlers move their work onto the UI dispatcher. Recording
 * commands stay disabled until InitCommand has confirmed the room.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.Logging;
using NAudio.CoreAudioApi;
using PlayRoomClient.Api;
using PlayRoomClient.Api.Model;
using PlayRoomClient.Audio;
using PlayRoomClient.Helpers;
using PlayRoomClient.Models;
using PlayRoomClient.Services;
using Refit;
using ScreenCapturerNS;
using WindowsDisplayAPI;
using Wpf.Ui;
using Wpf.Ui.Controls;

namespace PlayRoomClient.ViewModels.Pages;

public partial class DashboardViewModel : ObservableObject, INavigationAware, IDisposable
{
    private readonly ILogger<DashboardViewModel> _logger;
    private readonly ISnackbarService _snackbarService;
    private readonly FileService _fileService;
    private readonly CaptureService _captureService;
    private readonly SettingsService _settingsService;
    private readonly WindowService _windowService;
    private readonly IPlayRoomApi _api;
    
    private bool _isInitialized;
    /// <summary>
    /// Incremented by every preview start and stop. A delayed start compares the value it captured
    /// with this one and gives up if they differ: a start captures 5, a stop raises it to 6, and
    /// the start returns without capturing.
    /// </summary>
    private int _previewVersion;

    private static readonly BitmapImage DefaultPreview = new(new Uri("/Assets/Preview.png", UriKind.RelativeOrAbsolute));

    private string _id;
    public string Id
    {
        get => _id;
        set
        {
            SetProperty(ref _id, value);
            // Any assignment clears IsInit, so the room must be checked again. The explicit
            // notifications matter when IsInit was already false: the generated setter then raises
            // nothing, but CanInit still depends on the new Id.
            IsInit = false;
            OnPropertyChanged(nameof(IsInit));
            OnPropertyChanged(nameof(CanInit));
            OnPropertyChanged(nameof(CanStartRecording));
            InitCommand.NotifyCanExecuteChanged();
            StartRecordCommand.NotifyCanExecuteChanged();
        }
    }

    /// <summary>
    /// IsInit feeds both CanInit and CanStartRecording, so each change refreshes those properties
    /// and re-queries both commands.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanInit)), NotifyCanExecuteChangedFor(nameof(InitCommand))]
    [NotifyPropertyChangedFor(nameof(CanStartRecording)), NotifyCanExecuteChangedFor(nameof(StartRecordCommand))]
    private bool _isInit;

    [ObservableProperty] private bool _isUploading;

    [ObservableProperty] private double _uploadProgress;

    [ObservableProperty] private string _uploadText;

    [ObservableProperty] private TimeSpan _recordingTime = TimeSpan.Zero;

    /// <summary>
    /// Paused counts as recording as well; only Stopped means idle.
    /// </summary>
    public bool IsRecording => RecordingState != RecordingState.Stopped;
    public bool IsPaused => RecordingState == RecordingState.Paused;

    private RecordingState _recordingState;

    public RecordingState RecordingState
    {
        get => _recordingState;
        set
        {
            // SetProperty's result is ignored, so the derived notifications and the
            // RecordingStateChangedMessage go out on every assignment, even when the value is
            // unchanged.
            SetProperty(ref _recordingState, value);
            OnPropertyChanged(nameof(IsPaused));
            OnPropertyChanged(nameof(IsRecording));
            OnPropertyChanged(nameof(CanStartRecording));
            OnPropertyChanged(nameof(CanStopRecording));
            StartRecordCommand.NotifyCanExecuteChanged();
            StopRecordCommand.NotifyCanExecuteChanged();
            WeakReferenceMessenger.Default.Send(new RecordingStateChangedMessage(_recordingState));
        }
    }

    [ObservableProperty] private ImageSource _image = DefaultPreview;

    /// <summary>
    /// Reused across preview frames and rebuilt only when the frame size changes.
    /// </summary>
    private WriteableBitmap _previewBitmap;
    private int _previewBitmapWidth;
    private int _previewBitmapHeight;

    public ObservableCollection<Display> Monitors { get; private set; } = new();
    public ObservableCollection<AudioDevice> AudioDevices { get; } = new();

    private readonly AudioDeviceChangeNotifier _audioDeviceChangeNotifier;
    private readonly MMDeviceCollection _devices;
    private readonly MMDeviceEnumerator _deviceEnumerator;

    private Display _selectedMonitor;

    public Display SelectedMonitor
    {
        get => _selectedMonitor;
        set
        {
            // Only a real change restarts the preview. The constructor's assignment of the first
            // monitor is what starts the first preview.
            if (SetProperty(ref _selectedMonitor, value))
            {
                StartPreviewMonitor();
            }
        }
    }

    [ObservableProperty] private AudioDevice _selectedMicrophone;

    [ObservableProperty] private bool _isEnabledMicrophone;

    [ObservableProperty] private AudioDevice _selectedSpeaker;

    [ObservableProperty] private bool _isEnabledSpeaker;

    [ObservableProperty] private double _microphoneVolume = 100;

    public string SystemVolume { get; }

    [ObservableProperty] private ApplicationSettings _applicationSettings;

    /// <summary>
    /// Matched as case-insensitive substrings in LoadMicrophones. Output-like words are included,
    /// so AudioDevices also holds speaker devices, and SelectedSpeaker is chosen from the same
    /// list.
    /// </summary>
    private readonly ISet<string> _microphoneKeywords = new HashSet<string>()
    {
        "Mic",
        "Микрофон",
        "HyperX SoloCast",
        "headset",
        "capture",
        "usb",
        "speaker",
        "headphone"
    };

    /// <summary>
    /// Ticks on the UI dispatcher once per second while recording, adding to RecordingTime.
    /// </summary>
    private readonly DispatcherTimer _recordingTimer;

    public DashboardViewModel(ILogger<DashboardViewModel> logger, ISnackbarService snackbarService,
        FileService fileService, CaptureService captureService,
        SettingsService settingsService, WindowService windowService,
        IPlayRoomApi api)
    {
        _logger = logger;
        _snackbarService = snackbarService;
        _fileService = fileService;
        _captureService = captureService;
        _settingsService = settingsService;
        _windowService = windowService;
        _api = api;

        _captureService.ErrorOccurred += _captureService_ErrorOccurred;

        _recordingTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(1)
        };
        _recordingTimer.Tick += _recordingTimer_Tick;

        // First() throws if no displays are returned.
        Monitors = new ObservableCollection<Display>(Display.GetDisplays());
        SelectedMonitor = Monitors.First();

        _deviceEnumerator = new MMDeviceEnumerator();
        var defaultOutputDevice = _deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        // The 0–1 scalar is scaled to a percentage with no decimals, e.g. 0.5 becomes "50". It is
        // read once here and never refreshed.
        SystemVolume = (defaultOutputDevice.AudioEndpointVolume.MasterVolumeLevelScalar * 100).ToString("0");

        LoadMicrophones();
        // Case-sensitive match on "Micro"; left null if no device name contains it.
        SelectedMicrophone = AudioDevices.FirstOrDefault(d => d.Name.Contains("Micro"));

        SelectedSpeaker = AudioDevices.FirstOrDefault(d => d.Name.Contains("Virtual Cable"));

        // Speaker capture is on only when a matching device was found above.
        IsEnabledSpeaker = SelectedSpeaker != null;

        _audioDeviceChangeNotifier = new AudioDeviceChangeNotifier();
        // Any default change, addition or removal rebuilds the device list. SelectedMicrophone and
        // SelectedSpeaker are not reassigned afterwards.
        _audioDeviceChangeNotifier.DefaultDeviceChanged += _audioDeviceChangeNotifier_DefaultDeviceChanged;
        _audioDeviceChangeNotifier.DeviceAdded += _audioDeviceChangeNotifier_DeviceAdded;
        _audioDeviceChangeNotifier.DeviceRemoved += _audioDeviceChangeNotifier_DeviceRemoved;

        WeakReferenceMessenger.Default.Register<UploadingProcessMessage>(this, UploadingProcessMessageHandler);
        WeakReferenceMessenger.Default.Register<RecordingPlayPauseMessage>(this, RecordingPlayPauseMessageHandler);
    }

    private void UploadingProcessMessageHandler(object r, UploadingProcessMessage m)
    {
        var value = m.Value;
        // Shown only while there is no error and progress is under 100, so reaching 100 or an
        // error hides it. These assignments are not moved onto the dispatcher.
        IsUploading = value is { HasError: false, Progress: < 100 };
        UploadProgress = value.Progress;
        UploadText = "Завантажується: " + value.FileName;
    }

    private void RecordingPlayPauseMessageHandler(object r, RecordingPlayPauseMessage m)
    {
        // Runs synchronously on the UI dispatcher. When stopped, it starts only if
        // CanStartRecording allows it; otherwise it toggles pause and resume. OnStartRecord's task
        // is not awaited, so its room check finishes later.
        System.Windows.Application.Current?.Dispatcher.Invoke(() =>
        {
            if (RecordingState == RecordingState.Stopped)
            {
                if (CanStartRecording)
                {
                    OnStartRecord();
                }
            }
            else
            {
                PauseResumeRecord();
            }
        });
    }

    private void StartPreviewMonitor()
    {
        try
        {
            ScreenCapturer.StopCapture(); // Stop if it's already running
            var version = ++_previewVersion;

            // The restart waits a second on a worker thread, so the UI thread is not blocked while
            // the previous capture winds down. A later start or stop within that second cancels it.
            Task.Run(() =>
            {
                Thread.Sleep(TimeSpan.FromSeconds(1));
                if (version != _previewVersion) return;
                ScreenCapturer.StartCapture(bitmap =>
                {
                    try
                    {
                        // Frames arrive on the capturer's thread, so each copy into the
                        // WriteableBitmap is dispatched to the UI thread. Exceptions from
                        // dispatching a frame are swallowed.
                        System.Windows.Application.Current?.Dispatcher.Invoke(() => { UpdatePreviewBitmap(bitmap); });
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }, GetMonitorIndex(), default);
            }).ContinueWith(t => _logger.LogError(t.Exception, "Error starting preview monitor"), TaskContinuationOptions.OnlyOnFaulted);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error starting preview monitor");
        }
    }

    private void StopPreviewMonitor()
    {
        // Raising the version makes any pending delayed start abandon itself.
        _previewVersion++;
        ScreenCapturer.StopCapture();
    }

    private int GetMonitorIndex()
    {
        var index = Monitors.IndexOf(SelectedMonitor);
        // Falls back to the first monitor when the selection is not in the list, e.g. when it is
        // null.
        return index != -1 ? index : 0;
    }

    private void UpdatePreviewBitmap(Bitmap bitmap)
    {
        try
        {
            // Rebuilt on the first frame or when the resolution changes, e.g. from 1920x1080 to
            // 2560x1440.
            if (_previewBitmap == null || _previewBitmapWidth != bitmap.Width ||
                _previewBitmapHeight != bitmap.Height)
            {
                _previewBitmapWidth = bitmap.Width;
                _previewBitmapHeight = bitmap.Height;
                _previewBitmap = new WriteableBitmap(_previewBitmapWidth, _previewBitmapHeight, 96, 96,
                    System.Windows.Media.PixelFormats.Bgra32, null);
            }

            bitmap.CopyDataFromBitmapTo(_previewBitmap);
            // After the first frame this assigns the same instance, so the generated setter raises
            // PropertyChanged only when a new bitmap was created.
            Image = _previewBitmap;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error updating preview bitmap");
        }
    }

    private void LoadMicrophones()
    {
        // The bound list is emptied and refilled in place, so it is briefly empty during a reload.
        AudioDevices.Clear();

        foreach (var audioDevice in FfmpegHelper.GetAudioDevices())
        {
            if (_microphoneKeywords.Any(keyword =>
                    audioDevice.Name.Contains(keyword, StringComparison.OrdinalIgnoreCase)))
            {
                AudioDevices.Add(audioDevice);
            }
        }

        _logger.LogInformation("Load audio devices: {@AudioDevices}", AudioDevices);
    }

    private void _audioDeviceChangeNotifier_DefaultDeviceChanged(DataFlow dataFlow, Role deviceRole, string defaultDeviceId)
    {
        LoadMicrophones();
    }

    private void _audioDeviceChangeNotifier_DeviceRemoved(string deviceId)
    {
        LoadMicrophones();
    }

    private void _audioDeviceChangeNotifier_DeviceAdded(string deviceId)
    {
        LoadMicrophones();
    }

    private void _recordingTimer_Tick(object sender, EventArgs e)
    {
        // Counts whole ticks rather than reading a clock, so a partial second before a stop is not
        // added.
        RecordingTime = RecordingTime.Add(_recordingTimer.Interval);
    }

    public bool CanInit => !string.IsNullOrEmpty(Id) && !IsInit;

    [RelayCommand(CanExecute = "CanInit")]
    private async Task OnInit()
    {
        // A failed check leaves IsInit false, so the command stays enabled for another try.
        if (!await CheckRoom(Id))
        {
            return;
        }

        IsInit = true;
    }

    /// <summary>
    /// Returns false only when a response arrived with a non-success status. If the call throws,
    /// the error is logged, room stays null, and the method returns true.
    /// </summary>
    private async Task<bool> CheckRoom(string id)
    {
        ApiResponse<RoomResponse> room = null;
        try
        {
            room = await _api.GetRoom(id); // can cause exception 
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error during getting room info.");
        }

        if (room != null && !room.IsSuccessStatusCode)
        {
            string message = "Не вдалося знайти кімнату Id = " + id;
            try
            {
                // The text is taken from the "message" field of the error body. Any parse failure,
                // missing field or null content is caught, and the default text is kept.
                var data = System.Text.Json.Nodes.JsonNode.Parse((room.Error as ApiException)?.Content);
                var dataMessage = data["message"].ToString();
                if (!string.IsNullOrEmpty(dataMessage))
                {
                    message = dataMessage;
                }
            }
            catch (Exception)
            {
            }

            _snackbarService.Show("Помилка", message,
                ControlAppearance.Danger,
                new SymbolIcon(SymbolRegular.ErrorCircle20), TimeSpan.FromSeconds(5));
            return false;
        }

        return true;
    }

    /// <summary>
    /// Starting is allowed once the room is initialized, and only while idle or paused.
    /// </summary>
    public bool CanStartRecording => IsInit && (!IsRecording || IsPaused);

    [RelayCommand(CanExecute = "CanStartRecording")]
    private async Task OnStartRecord()
    {
        // The room is checked again on every start through this command, resume included.
        if (!await CheckRoom(Id))
        {
            return;
        }

        StopPreviewMonitor();
        // A fresh start resets the time. Resume, through Start or PauseResumeRecord, does not, so
        // paused recordings keep counting on.
        if (!IsRecording) RecordingTime = TimeSpan.Zero;
        StartRecording();
    }

    private void StartRecording()
    {
        // Check if disk free space is less than 1GB
        var availableDiskSpace = GetFreeDiskSpace();
        // The threshold is in GiB, e.g. 0.8 free blocks the start. On a resume the state then
        // stays Paused.
        if (availableDiskSpace <= 1)
        {
            _snackbarService.Show(
                "Помилка",
                "На вашому локальному диску доступно меньше 1Gb вільного місця. Для успішного запису ігрового процесу радимо звільними принаймні 3Gb.",
                ControlAppearance.Danger,
                new SymbolIcon(SymbolRegular.ErrorCircle20), TimeSpan.FromSeconds(5));
            return;
        }

        // Device ids are null when the device is disabled or not selected. The volume is
        // truncated, e.g. 72.6 becomes 72.
        var options = new RecordingOption()
        {
            Display = SelectedMonitor,
            SpeakerDeviceId = IsEnabledSpeaker ? SelectedSpeaker?.DeviceId : null,
            MicrophoneDeviceId = IsEnabledMicrophone ? SelectedMicrophone?.DeviceId : null,
            MicrophoneVolume = (int)MicrophoneVolume
        };

        // State and timer change before the capture starts. Start runs on a thread-pool task that
        // is not awaited, so its exceptions are not observed here.
        RecordingState = RecordingState.Recording;
        _recordingTimer.Start();
        _logger.LogInformation("Start recording {Id} {@options}", Id, options);
        Task.Run(() => _captureService.Start(Id, options));
    }

    private void StopRecording(RecordingState state)
    {
        _logger.LogInformation("Stop recording {Id}", Id);
        // Shared by pause and stop: the capture is stopped in both cases, and only the resulting
        // state differs.
        _captureService.Stop();
        RecordingState = state;
        _recordingTimer.Stop();
    }

    [RelayCommand]
    private void PauseResumeRecord()
    {
        // Any state other than Recording, Stopped included, goes to StartRecording directly. That
        // path skips OnStartRecord's room check and preview stop and keeps RecordingTime.
        if (RecordingState == RecordingState.Recording)
        {
            _logger.LogInformation("Pause recording {Id}", Id);
            StopRecording(RecordingState.Paused);
        }
        else
        {
            StartRecording();
        }
    }

    public bool CanStopRecording => IsInit && IsRecording;

    [RelayCommand(CanExecute = "CanStopRecording")]
    private async Task OnStopRecord(CancellationToken token)
    {
        // The screenshot is taken while the capture is still running, before it is stopped.
        _captureService.SaveScreenshot(Id);
        StopRecording(RecordingState.Stopped);
        StartPreviewMonitor();

        // Cancelling the token during this delay throws and skips the upload. The upload itself
        // runs unawaited with the same token.
        await Task.Delay(TimeSpan.FromSeconds(2), token);
        Task.Run(() => _fileService.UploadRoomFiles(Id, ApplicationSettings.Backup, _snackbarService,  token));
    }

    [RelayCommand]
    private void Minimize()
    {
        _windowService.ToggleWindowState();
    }

    private double GetFreeDiskSpace()
    {
        // Measures the drive that holds the application's base directory.
        var rootPath = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
        DriveInfo driveInfo = new DriveInfo(rootPath);
        // Bytes to GiB, e.g. 5368709120 bytes gives 5.0.
        return driveInfo.AvailableFreeSpace / (1024D * 1024D * 1024D);
    }

    private void _captureService_ErrorOccurred(string error)
    {
        // Sets the state to Stopped and stops the timer on the UI thread. _captureService.Stop is
        // not called and the preview is not restarted here.
        System.Windows.Application.Current.Dispatcher.Invoke(() =>
        {
            RecordingState = RecordingState.Stopped;
            _recordingTimer.Stop();
            _snackbarService.Show("Помилка", error,
                ControlAppearance.Danger,
                new SymbolIcon(SymbolRegular.ErrorCircle20), TimeSpan.FromSeconds(5));
        });
    }

    public void OnNavigatedTo()
    {
        // Settings are reloaded on every visit, so the upload uses the current Backup flag.
        ApplicationSettings = _settingsService.GetSettings();
        // The first navigation skips this, because the constructor already started the preview
        // when it set SelectedMonitor. A running or paused recording keeps it stopped.
        if (_isInitialized && !IsRecording)
        {
            StartPreviewMonitor();
        }
        _isInitialized = true;
    }

    public void OnNavigatedFrom()
    {
        // Leaving the page always stops the preview and cancels any pending delayed start.
        StopPreviewMonitor();
    }

    public void Dispose()
    {
        _captureService.Dispose();
        _audioDeviceChangeNotifier.Dispose();
        _deviceEnumerator.Dispose();
        // Stopping the preview last also raises the version, so a delayed start still pending
        // gives up.
        StopPreviewMonitor();
    }
}
