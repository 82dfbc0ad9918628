/*
 * Uploads locally stored attendances to a terminal, one pass per connection signal. The
 * constructor routes each connection-info callback into an event, and ExecuteAsync waits on that
 * event. Each pass then reads the stored Pmid and current terminal group and resolves the terminal
 * connection for that group. It checks through the attendance policy that this is the required
 * terminal, then sends every unprocessed attendance and marks and saves each one that succeeds. If
 * any precondition fails, the pass is skipped until the next signal. Resume, Suspend and
 * DisposeAsync do nothing.
 */
using Biometric.Mobile.ApplicationLayer.Common;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.AttendanceUpload
{

    public class AttendanceUploadBackgroundService : IBackgroundService, IAsyncDisposable
    {
        private readonly ILogger<AttendanceUploadBackgroundService> _logger;
        private readonly IConnectionListener _connectionListener;
        private readonly IServiceProvider _serviceProvider;
        private readonly IPreferencesStorage _preferences;
        private readonly ITerminalApiClient _terminalClient;
        private readonly ITerminalDiscoverService _terminalDiscoverService;
        private readonly IAttendancePolicy _attendancePolicy;

        /// <summary>
        /// Set by the connection listener callback and awaited at the top of each pass; it is the
        /// only thing that starts an upload pass.
        /// </summary>
        private CoalescingAsyncAutoResetEvent _eventAwaiter = new();

        public AttendanceUploadBackgroundService(ILogger<AttendanceUploadBackgroundService> logger,
            IConnectionListener connectionListener, IServiceProvider serviceProvider, IPreferencesStorage preferences,
            ITerminalApiClient terminalClient, ITerminalDiscoverService terminalDiscoverService,
            IAttendancePolicy attendancePolicy)
        {
            _logger = logger;
            _connectionListener = connectionListener;
            _serviceProvider = serviceProvider;
            _preferences = preferences;
            _terminalClient = terminalClient;
            _terminalDiscoverService = terminalDiscoverService;
            _attendancePolicy = attendancePolicy;

            // This is an assignment, not +=, so it replaces whatever callback the listener held.
            // The received info is ignored; it only wakes the loop.
            _connectionListener.ConnectionInfoRecieved = (_) => _eventAwaiter.Set();
        }

        public ValueTask DisposeAsync()
        {
            return ValueTask.CompletedTask;
        }

        public async Task ExecuteAsync(CancellationToken token)
        {
            // Each pass has its own try, so an exception in one pass is logged and the loop
            // waits for the next signal.
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Blocks until a connection signal arrives; the check below stops the service
                    // if cancellation was requested in the meantime.
                    await _eventAwaiter.WaitAsync(token);

                    if (token.IsCancellationRequested)
                    {
                        return;
                    }

                    // A new scope for each pass means the repository and its scoped dependencies
                    // are disposed when the try block is left, including through continue.
                    await using var scope = _serviceProvider.CreateAsyncScope();

                    var repository = scope.ServiceProvider.GetRequiredService<IAttendanceRepository>();

                    var pmidStr = await _preferences.GetAsync("Pmid");

                    // Without a parseable current terminal group or Pmid there is no target, so
                    // the pass is skipped silently until the next signal.
                    if (!Guid.TryParse(await _preferences.GetAsync("CurrentTerminalGroupId"), out var terminalGroupId))
                    {
                        continue;
                    }

                    if (!Guid.TryParse(pmidStr, out var pmid))
                    {
                        continue;
                    }

                    var terminalConnectionInfo = _terminalDiscoverService.GetCurrentConnectionInfo(terminalGroupId);

                    if (terminalConnectionInfo.IsFailure)
                    {
                        continue;
                    }

                    var checkResult = await _attendancePolicy.IsRequiredTerminalConnected(terminalConnectionInfo.Value);

                    // A failed check and a false answer are treated alike: nothing is uploaded
                    // this pass.
                    if(checkResult.IsFailure || !checkResult.Value)
                    {
                        _logger.LogWarning("Available terminal does not match current termianl group");
                        continue;
                    }

                    // Runs before any TryProcessAttendanceAsync call and again on every pass, so
                    // the client uses the connection info just resolved.
                    _terminalClient.Initialize(terminalConnectionInfo.Value);

                    var attendances = await repository.GetAllUnporcessedAttendancesAsync(terminalGroupId);

                    foreach (var attendance in attendances)
                    {
                        _logger.LogInformation("Trying to send attendance: {attendance}", attendance);

                        var sendingResult = await _terminalClient.TryProcessAttendanceAsync(attendance, pmid);

                        // A failed send leaves the attendance unmarked and unsaved, and the
                        // remaining attendances are still tried.
                        if (!sendingResult.IsSuccess)
                        {
                            _logger.LogError("Failed to send attendance: {message}", sendingResult.Error);
                            continue;

                        }

                        // Each attendance is marked and saved as soon as it is sent. If a later
                        // one throws, the ones already sent have been persisted as sent.
                        attendance.ChangeSendingStatus(true);

                        await repository.SaveAsync(attendance);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Attendance upload backgound service fail");
                }
            }
        }

        public void Resume()
        {
        }

        public void Suspend()
        {
        }
    }
}
