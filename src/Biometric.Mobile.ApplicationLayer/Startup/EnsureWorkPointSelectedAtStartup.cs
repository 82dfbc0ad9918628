/*
 * Startup step that makes the work point matching the current Wi-Fi network the current one. It
 * stops quietly when the SSID is null, when no stored work point matches it, or when that work
 * point is already current. An SSID read failure or a rejected change is logged and ends the step.
 * On change, it stores the new terminal group id and network id in preferences and publishes the
 * domain events that WorkContext collected.
 */
using System;
using System.Threading.Tasks;

using Biometric.Mobile.Core.Abstractions.Domain;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;

using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Startup;

/// <summary>
/// Проверяет, что при наличии доступных терминалов пользователь подключен к точке
/// и эта точка установлена как текущая.
/// </summary>
public class EnsureWorkPointSelectedAtStartup : IStartupService
{
    private readonly ILogger<EnsureWorkPointSelectedAtStartup> _logger;
    private readonly IPreferencesStorage _preferences;
    private readonly IWorkPointRepository _repository;
    private readonly IDomainEventDispatcher _eventDispatcher;
    private readonly IWifiService _wifiService;
    public int Priority => -1;
    public EnsureWorkPointSelectedAtStartup(
        ILogger<EnsureWorkPointSelectedAtStartup> logger,
        IPreferencesStorage preferencesStorage,
        IWorkPointRepository workPointRepository,
        IDomainEventDispatcher eventDispatcher,
        IWifiService wifiService)
    {
        _logger = logger;
        _preferences = preferencesStorage;
        _repository = workPointRepository;
        _eventDispatcher = eventDispatcher;
        _wifiService = wifiService;
    }
    public async Task ExecuteAsync()
    {
        var wifiInfo = await _wifiService.GetCurrentWifiSsidAsync();
        if (wifiInfo.IsFailure)
        {
            _logger.LogError("Failed to get wifi ssid at {service}, reason {reason}", nameof(EnsureWorkPointSelectedAtStartup), wifiInfo.Error);
            return;
        }

        // A null SSID gives nothing to match against stored work points.
        var ssid = wifiInfo.Value.Ssid;
        if (ssid is null)
            return;

        var workPoint = await _repository.GetWorkPointByNetworkSsid(ssid);

        if (workPoint is null)
            return;

        var currentTerminalGroupId = await _preferences.GetAsync("CurrentTerminalGroupId");

        // Already current: nothing is written and no events are published.
        if (Guid.TryParse(currentTerminalGroupId, out var terminalGroupId)
            && workPoint.TerminalGroupId == terminalGroupId)
            return;

        // A fresh context for each run. ChangeWorkPoint validates the switch and records the
        // domain events that are published below.
        var context = new WorkContext();
        var changeOperationResult = context.ChangeWorkPoint(workPoint);
        if (changeOperationResult.IsFailure)
        {
            _logger.LogError("Failed to change current workpoint at {service}, reason {reason}", nameof(EnsureWorkPointSelectedAtStartup), changeOperationResult.Error);
            return;
        }

        // Both ids are written before the events are published, and only after ChangeWorkPoint
        // succeeds.
        await _preferences.SetAsync("CurrentTerminalGroupId", workPoint.TerminalGroupId.ToString());
        await _preferences.SetAsync("CurrentNetworkId", workPoint.NetworkId.ToString());
        _eventDispatcher.PublishRange(context.DomainEvents);
        // The events are cleared once they have been handed to the dispatcher.
        context.ClearDomainEvents();
    }
}
