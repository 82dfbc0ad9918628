using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;

/// <summary>
/// Judges against the current work point, the one stored under "CurrentTerminalGroupId"; with
/// none stored or none found every rule fails.
/// </summary>
public class AttendancePolicy : IAttendancePolicy
{
    private readonly IPreferencesStorage _preferences;
    private readonly IWorkPointRepository _repository;

    public AttendancePolicy(IPreferencesStorage preferences, IWorkPointRepository repository)
    {
        _preferences = preferences;
        _repository = repository;
    }

    public async Task<Result<bool>> IsThisDeviceAllowed(Guid pmid) =>
        (await GetCurrentWorkPointAsync()).Map(workPoint => workPoint.DeviceMode switch
        {
            UniqueDeviceMode.WithOutVerification => true,
            UniqueDeviceMode.OnlyOne => workPoint.DefaultPmid == pmid,
            _ => false
        });

    /// <summary>
    /// Connected to the work point's SSID and, where the work point names a BSSID, to that access
    /// point (BSSID case aside).
    /// </summary>
    public async Task<Result<bool>> IsWifiAllowed(WifiStateInfo wifi) =>
        (await GetCurrentWorkPointAsync()).Map(workPoint => wifi.IsConnected
            && wifi.Ssid == workPoint.AllowedWifiSsid
            && (string.IsNullOrEmpty(workPoint.AllowedWifiBssid)
                || string.Equals(wifi.Bssid, workPoint.AllowedWifiBssid, StringComparison.OrdinalIgnoreCase)));

    public async Task<Result<bool>> IsOfflineAllowed() =>
        (await GetCurrentWorkPointAsync()).Map(workPoint => workPoint.IsOfflineAllowed);

    public async Task<Result<bool>> IsRequiredTerminalConnected(ConnectionInfo info) =>
        (await GetCurrentWorkPointAsync()).Map(workPoint => info.TerminalGroupId == workPoint.TerminalGroupId);

    private async Task<Result<WorkPoint>> GetCurrentWorkPointAsync()
    {
        if (!Guid.TryParse(await _preferences.GetAsync("CurrentTerminalGroupId"), out var terminalGroupId))
            return Result.Failure<WorkPoint>("Не выбрана точка для работы");

        var workPoint = await _repository.GetWorkPointTerminalGroupById(terminalGroupId);
        return workPoint ?? Result.Failure<WorkPoint>("Выбранная точка для работы не найдена");
    }
}
