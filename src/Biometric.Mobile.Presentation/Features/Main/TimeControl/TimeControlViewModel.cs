/*
 * Backs the shift screen by loading shift, work point, role and employee data through a use case
 * into observable properties, from which display strings are derived. The constructor hooks
 * terminal and Wi-Fi listeners, whose policy-checked results are posted to the main thread, and
 * reloads data on every CurrentWorkPointChanged event. A 200 ms timer re-announces the duration so
 * an open shift's elapsed time keeps ticking. The commands open or close the shift, refresh
 * reference data from the server, navigate, or share today's logs. Each use case call shares the
 * single cancellation token.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;
using Biometric.Mobile.Core.Abstractions.Domain;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Events;
using Biometric.Mobile.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Storage;
using Microsoft.Extensions.Logging;
using Timer = System.Timers.Timer;

namespace Biometric.Mobile.Presentation.Features.Main.TimeControl;

public partial class TimeControlViewModel : ObservableObject
{
    private readonly IUseCase<LoadTimeControlInfoRequest, LoadTimeControlInfoResponse> _loadTimeControlInfoUseCase;
    private readonly IUseCase<ProcessAttendanceRequest, ProcessAttendanceResponse> _processAttendanceUseCase;
    private readonly IUseCase<UpdateWorkpointsFromServerRequest, UpdateWorkpointsFromServerResponse> _updateWorkpointsInfoFromServerUseCase;
    private readonly IUseCase<UpdateRolesFromServerRequest, UpdateRolesFromServerResponse> _updateRolesInfoFromServerUseCase;
    private readonly IAttendancePolicy _attendancePolicy;
    private readonly IConnectionListener _connectionListener;
    private readonly IDomainEventDispatcher _eventDispatcher;
    private readonly IWifiStateListener _wifiStateListener;
    private readonly ILogger<TimeControlViewModel> _logger;

    /// <summary>
    /// LoadData resets this to false on both its failure and success paths, which ends the refresh
    /// indicator.
    /// </summary>
    [ObservableProperty] private bool _isRefreshing;
    [ObservableProperty] private bool _isAttendanceOpened;
    [ObservableProperty] private DateTimeOffset? _openTime;
    [ObservableProperty] private DateTimeOffset? _closeTime;
    [ObservableProperty] private bool _isTerminalAlive;
    [ObservableProperty] private bool _isWifiConnected;
    [ObservableProperty] private bool _isErrorOccured;
    [ObservableProperty] private bool _isAttendanceStatusMessageNotEmpty;
    public string? FormattedOpenTime => OpenTime?.ToString("HH:mm:ss");
    public string? FormattedCloseTime => CloseTime?.ToString("HH:mm:ss");
    /// <summary>
    /// With no close time the duration runs to the current moment, e.g. OpenTime 09:00:00 and now
    /// 10:15:30 gives "01:15:30". A null OpenTime makes the subtraction null, so the result is
    /// null. The hh format shows only the hours component of the TimeSpan and drops whole days.
    /// </summary>
    public string? FormattedDuration => ((CloseTime ?? DateTimeOffset.Now) - OpenTime)?.ToString(@"hh\:mm\:ss");
    /// <summary>
    /// Kept current by OnIsAttendanceOpenedChanged, since the generated property raises no
    /// notification for this computed one.
    /// </summary>
    public string ProcessAttendanceButtonText => IsAttendanceOpened ? "Закрыть смену" : "Открыть смену";

    /// <summary>
    /// Shared by all instances and incremented once per construction. _currentCount keeps this
    /// instance's number for the trace log.
    /// </summary>
    private static int Counter;
    private int _currentCount;

    /// <summary>
    /// The timer only raises a change notification for FormattedDuration, so the bound text updates
    /// about five times a second.
    /// </summary>
    private readonly Timer _durationTimer = new(TimeSpan.FromMilliseconds(200));
    private readonly CancellationTokenSource _mainCts = new();
    [ObservableProperty] private string _currentWorkPointName = string.Empty;
    [ObservableProperty] private string _employeeName = string.Empty;
    [ObservableProperty] private string _currentRoleName = string.Empty;
    [ObservableProperty] private string _attendanceStatusMessage = string.Empty;
    [ObservableProperty] private string _errorMessage = string.Empty;

    public TimeControlViewModel(IUseCase<LoadTimeControlInfoRequest, LoadTimeControlInfoResponse> loadAttendanceInfoUseCase,
        IUseCase<ProcessAttendanceRequest, ProcessAttendanceResponse> processAttendanceUseCase,
        IUseCase<UpdateWorkpointsFromServerRequest, UpdateWorkpointsFromServerResponse> updateWorkpointsInfoUseCase,
        IUseCase<UpdateRolesFromServerRequest, UpdateRolesFromServerResponse> updateRolesInfoFromServerUseCase,
        IAttendancePolicy attendancePolicy,
        IConnectionListener connectionListener,
        IDomainEventDispatcher eventDispatcher,
        IWifiStateListener wifiStateListener,
        ILogger<TimeControlViewModel> logger)
    {
        _loadTimeControlInfoUseCase = loadAttendanceInfoUseCase;
        _processAttendanceUseCase = processAttendanceUseCase;
        _updateWorkpointsInfoFromServerUseCase = updateWorkpointsInfoUseCase;
        _updateRolesInfoFromServerUseCase = updateRolesInfoFromServerUseCase;
        _attendancePolicy = attendancePolicy;
        _connectionListener = connectionListener;
        _eventDispatcher = eventDispatcher;
        _wifiStateListener = wifiStateListener;

        _connectionListener.ConnectionInfoRecieved += OnConnectionInfoRecieved;
        _connectionListener.ConnectionLost += OnConnectionLost;
        _wifiStateListener.ConnectionInfoRecieved += OnWifiConnectedChanged;
        // Any work point change reloads the whole screen.
        _eventDispatcher.Subscribe<CurrentWorkPointChanged>(async _ => await LoadData(), true);

        _durationTimer.Elapsed += OnDurationTimerElapsed;
        // Started here, so the duration ticks before the page has loaded.
        _durationTimer?.Start();
        _logger = logger;

        Counter++;
        _currentCount = Counter;
        _logger.LogTrace("TimeControlViewModel created {count}",  _currentCount);
    }

    /// <summary>
    /// Only a successful policy result whose value is true marks Wi-Fi as connected. A failure or a
    /// false value both show as disconnected.
    /// </summary>
    async void OnWifiConnectedChanged(WifiStateInfo info)
    {
        var allowedResult = await _attendancePolicy.IsWifiAllowed(info);
        MainThread.BeginInvokeOnMainThread(() => IsWifiConnected = allowedResult is { IsSuccess: true, Value: true });
    }

    void OnConnectionLost()
    {
        // A lost connection clears the flag straight away, without consulting the policy.
        MainThread.BeginInvokeOnMainThread(() => IsTerminalAlive = false);
    }

    async void OnConnectionInfoRecieved(ConnectionInfo info)
    {
        // This follows the same rule as the Wi-Fi handler: anything but a successful true result
        // marks the terminal as not alive.
        var connectedResult = await _attendancePolicy.IsRequiredTerminalConnected(info);
        MainThread.BeginInvokeOnMainThread(() => IsTerminalAlive = connectedResult is { IsSuccess: true, Value: true });
    }

    [RelayCommand]
    private async Task PageLoadedAsync()
    {
        await LoadData();
    }

    [RelayCommand]
    private async Task RefreshAsync()
    {
        // Work points and then roles are updated in sequence, and the screen reloads only after
        // both calls complete.
        await _updateWorkpointsInfoFromServerUseCase.ExecuteAsync(new UpdateWorkpointsFromServerRequest(), _mainCts.Token);
        await _updateRolesInfoFromServerUseCase.ExecuteAsync(new UpdateRolesFromServerRequest(), _mainCts.Token);
        await LoadData();
    }

    [RelayCommand]
    private async Task ProcessEventAsync()
    {
        var processAttendanceResult = await _processAttendanceUseCase.ExecuteAsync(new ProcessAttendanceRequest(), _mainCts.Token);
        // The flag is assigned before the branch, so a success clears an error left by an earlier
        // attempt.
        IsErrorOccured = processAttendanceResult.IsFailure;
        if (processAttendanceResult.IsFailure)
        {
            ErrorMessage = processAttendanceResult.Error;
            return;
        }

        // The reload fetches the new open and close times, which in turn update the button text
        // and duration.
        await LoadData();
    }

    [RelayCommand]
    private async Task GoToProfileAsync()
    {
        await Shell.Current.GoToAsync("Profile");
    }

    [RelayCommand]
    private async Task ChangeWrokPointAsync()
    {
        await Shell.Current.GoToAsync("ChangeWorkPoint");
    }

    [RelayCommand]
    public async Task ShareLogsAsync()
    {
        var today = DateTime.Now;
        var logsDir = Path.Combine(FileSystem.AppDataDirectory, "logs");
        // The pattern matches files whose names start with "app-" followed by today's local date
        // as yyyyMMdd, and end in ".log".
        var allFiles = Directory.GetFiles(logsDir, $"app-{today:yyyyMMdd}*.log");
        // Paths are sorted in descending order, so among files sharing the date prefix the
        // later-sorting suffixes come first.
        var files = allFiles.OrderByDescending(f => f);
        await Share.Default.RequestAsync(new ShareMultipleFilesRequest
        {
            Title = "Поделиться логами",
            Files = files.Select(f => new ShareFile(f)).ToList()
        });
    }
    
    /// <summary>
    /// Reads the shift snapshot and copies it into the bound properties. On failure it sets the
    /// error state, stops the refresh indicator and leaves every other property untouched.
    /// </summary>
    async Task LoadData()
    {
        var loadAttendanceInfoResult = await _loadTimeControlInfoUseCase.ExecuteAsync(new LoadTimeControlInfoRequest(), _mainCts.Token);
        if (loadAttendanceInfoResult.IsFailure)
        {
            IsErrorOccured = true;
            ErrorMessage = loadAttendanceInfoResult.Error;
            IsRefreshing = false;
            return;
        }

        IsErrorOccured = false;

        // Without a terminal group name the previous work point text stays as it is.
        if (!string.IsNullOrEmpty(loadAttendanceInfoResult.Value.TerminalGroupName))
        {
            CurrentWorkPointName = $"Текущая точка: {loadAttendanceInfoResult.Value.NetworkName} / {loadAttendanceInfoResult.Value.OrganizationName} / {loadAttendanceInfoResult.Value.TerminalGroupName}";
        }

        // Null role or employee names keep the values already shown.
        if (loadAttendanceInfoResult.Value.CurrentRoleName != null)
        {
            CurrentRoleName = loadAttendanceInfoResult.Value.CurrentRoleName;
        }

        if (loadAttendanceInfoResult.Value.EmployeeName != null)
        {
            EmployeeName = loadAttendanceInfoResult.Value.EmployeeName;
        }

        // The shift is open while it has an open time and no close time.
        IsAttendanceOpened = loadAttendanceInfoResult.Value.AttendanceOpenedAt != null && loadAttendanceInfoResult.Value.AttendanceClosedAt == null;
        OpenTime = loadAttendanceInfoResult.Value.AttendanceOpenedAt;
        CloseTime = loadAttendanceInfoResult.Value.AttendanceClosedAt;
        // This value holds only until the Wi-Fi listener next reports and replaces it.
        IsWifiConnected = loadAttendanceInfoResult.Value.IsWifiConnected;
        // Calling the handler directly refreshes the duration at once instead of waiting for the
        // next tick.
        OnDurationTimerElapsed(null, null);
        IsRefreshing = false;
    }

    void OnDurationTimerElapsed(object? sender, System.Timers.ElapsedEventArgs? e)
    {
        // Elapsed is raised on a thread-pool thread. Nothing is written here; only a change
        // notification is raised.
        OnPropertyChanged(nameof(FormattedDuration));
    }

    partial void OnIsAttendanceOpenedChanged(bool value)
    {
        OnPropertyChanged(nameof(ProcessAttendanceButtonText));
    }

    /// <summary>
    /// The open time feeds both its own formatted text and the duration.
    /// </summary>
    partial void OnOpenTimeChanged(DateTimeOffset? value)
    {
        OnPropertyChanged(nameof(FormattedOpenTime));
        OnPropertyChanged(nameof(FormattedDuration));
    }

    /// <summary>
    /// Setting a close time stops the duration from following the clock.
    /// </summary>
    partial void OnCloseTimeChanged(DateTimeOffset? value)
    {
        OnPropertyChanged(nameof(FormattedCloseTime));
        OnPropertyChanged(nameof(FormattedDuration));
    }

    partial void OnAttendanceStatusMessageChanged(string value)
    {
        // A message made only of whitespace counts as empty.
        IsAttendanceStatusMessageNotEmpty = !string.IsNullOrWhiteSpace(AttendanceStatusMessage);
    }
}
