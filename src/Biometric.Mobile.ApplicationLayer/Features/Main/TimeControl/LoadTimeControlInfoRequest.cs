/*
 * Builds the read-only snapshot shown on the time-control screen for the terminal group stored in
 * preferences. It loads the last attendance and the work point for that group, then the main role
 * for the work point's network. It also checks whether the current Wi-Fi is allowed by the
 * attendance policy. Only a missing or unparsable group id, or a missing work point, fails the
 * call. A missing attendance, a missing role or any Wi-Fi error falls back to a default value
 * inside a successful response.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;

/// <summary>
/// Carries no data; every input is read from preferences and repositories.
/// </summary>
public record LoadTimeControlInfoRequest;

public record LoadTimeControlInfoResponse(
    string NetworkName,               // Название сети
    string OrganizationName,          // Название организации
    string TerminalGroupName,         // Название терминальной группы
    string EmployeeName,              // ФИО сотрудника
    string CurrentRoleName,           // Название активной роли (Гардероб, С.зал, с.бар)
    DateTimeOffset? AttendanceOpenedAt, // Время начала текущей смены
    DateTimeOffset? AttendanceClosedAt, // Время окончания смены
    bool IsSentToTerminal,            // Факт синхронизации с сервером (отправлялось ли ОВ успешно)
    bool IsWifiConnected              // Состояние интернета/доступа к терминалам
);

public class LoadTimeControlInfoUseCase : IUseCase<LoadTimeControlInfoRequest, LoadTimeControlInfoResponse>
{
    private readonly IPreferencesStorage _preferencesStorage;
    private readonly IWifiService _wifiService;
    private readonly IAttendancePolicy _attendancePolicy;
    private readonly IAttendanceRepository _attendanceRepository;
    private readonly IWorkPointRepository _workPointRepository;
    private readonly IEmployeeDataRepository _employeeDataRepository;

    public LoadTimeControlInfoUseCase(
        IPreferencesStorage preferencesStorage,
        IWifiService wifiService,
        IAttendanceRepository attendanceRepository,
        IWorkPointRepository workPointRepository,
        IEmployeeDataRepository employeeDataRepository,
        IAttendancePolicy attendancePolicy)
    {
        _attendanceRepository = attendanceRepository;
        _workPointRepository = workPointRepository;
        _employeeDataRepository = employeeDataRepository;
        _preferencesStorage = preferencesStorage;
        _wifiService = wifiService;
        _attendancePolicy = attendancePolicy;
    }

    public async Task<Result<LoadTimeControlInfoResponse>> ExecuteAsync(
        LoadTimeControlInfoRequest request,
        CancellationToken cancellation = default)
    {
        var terminalGroupId = await _preferencesStorage.GetAsync("CurrentTerminalGroupId");

        // A missing key and a stored value that is not a Guid both end here, with the same message
        // asking the user to connect to the work Wi-Fi.
        if (!Guid.TryParse(terminalGroupId, out var parsedTerminalGroupId))
        {
            return Result.Failure<LoadTimeControlInfoResponse>("Не выбрана точка для работы, подключитесь к рабочей сети WiFi");
        }

        // The attendance may be null, for example before the first shift; it then gives null
        // opened and closed times and IsSentToTerminal false.
        var attendance = await _attendanceRepository.GetLastAttendanceAsync(parsedTerminalGroupId);
        var workpoint = await _workPointRepository.GetWorkPointTerminalGroupById(parsedTerminalGroupId);

        if (workpoint is null)
        {
            return Result.Failure<LoadTimeControlInfoResponse>("Не выбрана точка для работы");
        }

        // Looked up by the work point's network id; a null role becomes "No main role" in the
        // response rather than a failure.
        var role = await _employeeDataRepository.GetMainRoleByNetworkId(workpoint.NetworkId);

        var isSentToTerminal = attendance?.IsSentToTerminal ?? false;
        bool isWifiConnected = false;

        // isWifiConnected becomes true only when the SSID read succeeds and the policy returns
        // success with true; any failure leaves it false without failing the use case.
        var ssidResult = await _wifiService.GetCurrentWifiSsidAsync();
        if (ssidResult.IsSuccess)
        {
            var wifiAllowedResult = await _attendancePolicy.IsWifiAllowed(ssidResult.Value);
            isWifiConnected = wifiAllowedResult.IsSuccess && wifiAllowedResult.Value;
        }

        var response = new LoadTimeControlInfoResponse(
            NetworkName: workpoint.NetworkName,
            OrganizationName: workpoint.OrganizationName,
            TerminalGroupName: workpoint.TerminalGroupName,
            EmployeeName: workpoint.EmployeeName,
            CurrentRoleName: role?.Name ?? "No main role",
            AttendanceOpenedAt: attendance?.OpenedAt,
            AttendanceClosedAt: attendance?.ClosedAt,
            IsSentToTerminal: isSentToTerminal,
            IsWifiConnected: isWifiConnected);

        // The response converts implicitly into a successful Result.
        return response;
    }
}
