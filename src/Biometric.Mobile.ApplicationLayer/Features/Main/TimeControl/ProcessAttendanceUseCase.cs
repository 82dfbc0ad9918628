/*
 * Toggles the employee's shift at the current terminal group and tries to report it to the
 * terminal. If there is no last attendance, or the last one is closed, it opens a new one;
 * otherwise it closes the open one. The checks run in a fixed order: stored ids and work point,
 * device permission, main role, Wi-Fi, then terminal reachability. The offline setting decides
 * whether an unreachable terminal aborts the call. The record is saved before any send and saved
 * again after the terminal accepts it. A failed or skipped send therefore still leaves the change
 * stored locally with its sent flag unset.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;

public record ProcessAttendanceRequest;

public record ProcessAttendanceResponse;

public class ProcessAttendanceUseCase : IUseCase<ProcessAttendanceRequest, ProcessAttendanceResponse>
{
    private readonly IAttendanceRepository _attendanceRepository;
    private readonly ITerminalApiClient _terminalClient;
    private readonly IWifiService _wifiService;
    private readonly IAttendancePolicy _attendancePolicy;
    private readonly IPreferencesStorage _preferencesStorage;
    private readonly IWorkPointRepository _workPointRepository;
    private readonly IEmployeeDataRepository _employeeDataRepository;
    private readonly ITerminalDiscoverService _terminalDiscoverService;

    public ProcessAttendanceUseCase(
        IAttendanceRepository attendanceRepository,
        ITerminalApiClient terminalClient,
        IWifiService wifiService,
        IAttendancePolicy attendancePolicy,
        IPreferencesStorage preferencesStorage,
        IWorkPointRepository workPointRepository,
        IEmployeeDataRepository employeeDataRepository,
        ITerminalDiscoverService terminalDiscoverService
        )
    {
        _attendanceRepository = attendanceRepository;
        _terminalClient = terminalClient;
        _wifiService = wifiService;
        _attendancePolicy = attendancePolicy;
        _preferencesStorage = preferencesStorage;
        _workPointRepository = workPointRepository;
        _employeeDataRepository = employeeDataRepository;
        _terminalDiscoverService = terminalDiscoverService;
    }

    public async Task<Result<ProcessAttendanceResponse>> ExecuteAsync(ProcessAttendanceRequest request, CancellationToken cancellation = default)
    {
        // 0. Получаем данные из хранилища

        var pmidStr = await _preferencesStorage.GetAsync("Pmid");

        // Pmid is read first but the group id is validated first; each missing value fails with
        // its own message.
        if (!Guid.TryParse(await _preferencesStorage.GetAsync("CurrentTerminalGroupId"), out var terminalGroupId))
            return Result.Failure<ProcessAttendanceResponse>("Не удалось получить id выбранной терминальной группы");

        if (!Guid.TryParse(pmidStr, out var pmid))
            return Result.Failure<ProcessAttendanceResponse>("Не удалось получить id устройства");

        var workpoint = await _workPointRepository.GetWorkPointTerminalGroupById(terminalGroupId);

        if (workpoint is null)
            return Result.Failure<ProcessAttendanceResponse>("Не удалось получить выбранню точку работы");

        // 1. Проверяем, является ли текущее устройство разрешенным для работы

        var isDeviceAllowed = await _attendancePolicy.IsThisDeviceAllowed(pmid);

        // A failed policy call is treated the same as the device not being allowed.
        if (isDeviceAllowed.IsFailure || !isDeviceAllowed.Value)
        {
            return Result.Failure<ProcessAttendanceResponse>("Открывать смены с этого устройства запрещено");
        }

        // 2. Проверяем, что текущий сотрудник обладает основной ролью
        //    (Может не обладать даже при том что точка доступна из-за ручного открытия точки с
        //     неосновной роли с дополнительной ролью этой точки)

        var mainRole = await _employeeDataRepository.GetMainRoleByNetworkId(workpoint.NetworkId);

        // Attendance.Create below needs mainRole.Id, so no shift can be opened without a main
        // role.
        if (mainRole is null)
        {
            return Result.Failure<ProcessAttendanceResponse>("Не удалось получить основную роль");
        }

        // 3. Проверяем правила политики

        var attendance = await _attendanceRepository.GetLastAttendanceAsync(terminalGroupId, default);

        var ssidResult = await _wifiService.GetCurrentWifiSsidAsync();

        // Unlike the info screen, an unreadable SSID here fails the whole operation.
        if (ssidResult.IsFailure)
            return Result.Failure<ProcessAttendanceResponse>(ssidResult.Error.ToMessage());

        // 3.1. Проверяем вайфай
        var isWifiAllowedResult = await _attendancePolicy.IsWifiAllowed(ssidResult.Value);

        if (isWifiAllowedResult.IsFailure)
            return Result.Failure<ProcessAttendanceResponse>(isWifiAllowedResult.Error);

        if (!isWifiAllowedResult.Value)
        {
            return Result.Failure<ProcessAttendanceResponse>($"Вы не подключены к разрешённой сети. Разрешенная: {workpoint.AllowedWifiSsid}, Текущая: {ssidResult.Value}");
        }

        // 3.2. Проверяем Get ID
        var isOfflienAllowedResult = await _attendancePolicy.IsOfflineAllowed();

        if(isOfflienAllowedResult.IsFailure)
            return Result.Failure<ProcessAttendanceResponse>(isOfflienAllowedResult.Error);

        // Synchronous lookup keyed by terminal group id. A failure is tolerated only when offline
        // mode is allowed; otherwise the call stops here.
        var connectionInfoResult = _terminalDiscoverService.GetCurrentConnectionInfo(terminalGroupId);

        if (connectionInfoResult.IsFailure && !isOfflienAllowedResult.Value)
            return Result.Failure<ProcessAttendanceResponse>("Информация о подключении к Get ID не найдена, оффлайн режим запрещен. Детали: " + connectionInfoResult.Error);

        if(connectionInfoResult.IsSuccess)
        { 
            // The client is set up with this connection before the connectivity check and before
            // the later ping and send.
            _terminalClient.Initialize(connectionInfoResult.Value);

            var isTerminalConnectedResult = await _attendancePolicy.IsRequiredTerminalConnected(connectionInfoResult.Value);

            if (isTerminalConnectedResult.IsFailure)
                return Result.Failure<ProcessAttendanceResponse>(isTerminalConnectedResult.Error);

            // For example, terminal not connected and offline allowed: execution continues to the
            // ping. Terminal not connected and offline forbidden: the call fails here.
            if (!isTerminalConnectedResult.Value && !isOfflienAllowedResult.Value)
                return Result.Failure<ProcessAttendanceResponse>("Get ID для выбранной точки не доступен, оффлайн режим запрещен");
        }

        // The ping result is used twice: to abort when offline is forbidden, and in step 5 to
        // decide whether to send. If offline is allowed and the ping fails, the record is saved
        // and never sent in this call.
        var terminalPingResult = await _terminalClient.TryPingAsync();

        if(terminalPingResult.IsFailure && !isOfflienAllowedResult.Value)
            return Result.Failure<ProcessAttendanceResponse>("Get ID не доступен, оффлайн режим запрещен. Детали: " + terminalPingResult.Error);

        // 4. Создаем attendance запись (открытие или закрытие)
        if (attendance is null || attendance.ClosedAt is not null)
        {
            // Opening case: a new attendance for this group, the work point's employee and the
            // main role.
            var attendanceResult = Attendance.Create(terminalGroupId, workpoint.EmployeeId, mainRole.Id);
            attendance = attendanceResult.Value;
        }
        else
        {
            // Closing case: if Close fails, nothing is saved. Otherwise the sent flag is reset so
            // that the closing itself still has to reach the terminal.
            var closeResult = attendance.Close();

            if (closeResult.IsFailure)
                return Result.Failure<ProcessAttendanceResponse>(closeResult.Error);

            attendance.ChangeSendingStatus(false);
        }

        // Persists the opening or closing before any terminal call, so a rejection below still
        // leaves this saved state.
        await _attendanceRepository.SaveAsync(attendance);

        // 5. Если есть связь с терминалом, отправляем на терминал

        if (terminalPingResult.IsSuccess)
        {
            // The device id read from preferences identifies this device to the terminal.
            var terminalResult = await _terminalClient.TryProcessAttendanceAsync(attendance, pmid);

            if (!terminalResult.IsSuccess)
            {
                return Result.Failure<ProcessAttendanceResponse>("Get ID отклонил операцию: " + terminalResult.Error);
            }

            // Marked sent only after the terminal accepts; the following save persists the flag.
            attendance.ChangeSendingStatus(true);
        }
        
        // 6. Сохраняем запись

        await _attendanceRepository.SaveAsync(attendance);

        // The response carries no data; success is signalled by the Result alone.
        return new ProcessAttendanceResponse();
    }
}
