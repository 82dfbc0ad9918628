/*
 * Picks the current work point automatically from wifi state. Initialize subscribes to the wifi
 * listener, and each connected report that carries an SSID is looked up as a work point. If that
 * work point differs from the stored terminal group, a WorkContext validates the change. The ids
 * are then saved to preferences and the domain events are published, in the same steps as
 * ChangeWorkPointUseCase.
 */
using Biometric.Mobile.Core.Abstractions.Domain;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.ChangeWorkPoint
{
    public class WorkPointSelectionHandler : IHandler
    {
        private readonly ILogger<WorkPointSelectionHandler> _logger;
        private readonly IWifiStateListener _listener;
        private readonly IPreferencesStorage _preferences;
        private readonly IWorkPointRepository _repository;
        private readonly IDomainEventDispatcher _eventDispatcher;

        public WorkPointSelectionHandler(ILogger<WorkPointSelectionHandler> logger, IWifiStateListener listener, IPreferencesStorage preferences, IWorkPointRepository repository, IDomainEventDispatcher eventDispatcher)
        {
            _logger = logger;
            _listener = listener;
            _preferences = preferences;
            _repository = repository;
            _eventDispatcher = eventDispatcher;
        }

        public Task Initialize(CancellationToken cancellation)
        {
            // No selection happens until this runs. Calling it twice subscribes the handler twice,
            // so each report would be handled twice.
            _listener.ConnectionInfoRecieved += HandleConnectionInfo;
            return Task.CompletedTask;
        }

        /// <summary>
        /// async void lets this method serve as the listener callback. The listener cannot await
        /// it, so reports arriving close together may be handled concurrently.
        /// </summary>
        private async void HandleConnectionInfo(WifiStateInfo info)
        {
            _logger.LogInformation("Received wifi state info: {info}", info);

            // Disconnected reports and reports with no SSID cannot map to a work point, so they
            // change nothing.
            if (!info.IsConnected || string.IsNullOrEmpty(info.Ssid))
            {
                return;
            }

            var workPoint = await _repository.GetWorkPointByNetworkSsid(info.Ssid);

            if (workPoint is null)
            {
                _logger.LogInformation("Workpoint with allowed ssid {ssid} not found", info.Ssid);
                return;
            }

            // If the work point is already current, nothing is saved or republished. A missing or
            // unparseable stored id falls through, and the work point is applied.
            if (Guid.TryParse(await _preferences.GetAsync("CurrentTerminalGroupId"), out var terminalGroupId) && workPoint.TerminalGroupId == terminalGroupId)
            {
                return;
            }

            var context = new WorkContext();
            var result = context.ChangeWorkPoint(workPoint);

            if(result.IsFailure)
            {
                _logger.LogError(result.Error);
                return;
            }

            // Same keys and order as ChangeWorkPointUseCase: save the ids first, then publish and
            // clear the events.
            await _preferences.SetAsync("CurrentTerminalGroupId", workPoint.TerminalGroupId.ToString());
            await _preferences.SetAsync("CurrentNetworkId", workPoint.NetworkId.ToString());

            _eventDispatcher.PublishRange(context.DomainEvents);
            context.ClearDomainEvents();

            _logger.LogInformation("Current workpoint changed to {workpoint}", workPoint);
        }
    }
}
