/*
 * Runs the attendance upload background service against a repository decorated so that its first
 * read of unsent shifts throws. A terminal host on a loopback port receives the uploads. The test
 * saves one unsent shift and reports a connection twice through the connection listener. It
 * expects the shift to reach the terminal exactly once, so a pass that fails must not stop later
 * signals from being handled.
 */
using Biometric.Mobile.ApplicationLayer.Features.Main.AttendanceUpload;
using Biometric.Mobile.ApplicationLayer.Features.Main.TerminalDiscover;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Tests.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Biometric.Mobile.Tests.Application;

/// <summary>
/// The upload of unsent shifts, with the attendance repository failing once as on a dropped connection.
/// </summary>
public class AttendanceUploadTests : DatabaseTest
{
    /// <summary>
    /// Decorate wraps the registered repository in FailingOnce, so the resolved
    /// IAttendanceRepository goes through the decorator.
    /// </summary>
    public AttendanceUploadTests() : base(services => services.Decorate<IAttendanceRepository, FailingOnce>())
    {
    }

    [Fact]
    public async Task A_pass_that_throws_leaves_later_signals_uploading()
    {
        // Resolved before the discovery subscribes, as at start: the upload sets the handler with "=".
        var upload = Get<IEnumerable<IBackgroundService>>().OfType<AttendanceUploadBackgroundService>().Single();
        await Get<AutoTerminalGroupDiscover>().Initialize(default);
        var workPoint = await SelectAsync(TestData.WorkPoint());
        Preferences.Values["Pmid"] = Guid.NewGuid().ToString();
        // One unsent shift for the point's terminal group, the only shift the terminal can
        // receive.
        await Get<IAttendanceRepository>().SaveAsync(Attendance.Create(workPoint.TerminalGroupId, Guid.NewGuid(), Guid.NewGuid()).Value);
        using var terminal = new TerminalHost(workPoint.TerminalGroupId);
        void Heard() => Get<IConnectionListener>().ConnectionInfoRecieved(
            new ConnectionInfo { TerminalGroupId = workPoint.TerminalGroupId, Address = "127.0.0.1", Port = terminal.Port });
        using var stop = new CancellationTokenSource();

        // The first signal comes before the worker starts running its loop.
        Heard();
        // ExecuteAsync is called directly with the test's token rather than through a host; the
        // returned task is awaited after cancellation.
        var worker = upload.ExecuteAsync(stop.Token);
        // The delay gives the first pass time to reach the throwing read before the second signal.
        await Task.Delay(500);
        Heard();
        // Polls up to 50 times at 100 ms, about five seconds, and stops as soon as the terminal
        // has stored something.
        for (var i = 0; i < 50 && terminal.Received.IsEmpty; i++)
            await Task.Delay(100);

        // Exactly one stored attendance: a later pass sent the shift, and it was not sent twice.
        Assert.Single(terminal.Received.Values);
        stop.Cancel();
        // Awaiting after Cancel expects the worker to end normally; any exception it ends with
        // fails the test.
        await worker;
    }

    private sealed class FailingOnce(IAttendanceRepository inner) : IAttendanceRepository
    {
        /// <summary>
        /// Static, so the count is shared by every FailingOnce in the process and never reset: only
        /// the first read in the whole run throws.
        /// </summary>
        private static int _reads;

        /// <summary>
        /// Interlocked.Increment keeps the first-call check correct even if reads overlap. The
        /// exception is thrown synchronously from the method, not stored in a returned task.
        /// </summary>
        public Task<IEnumerable<Attendance>> GetAllUnporcessedAttendancesAsync(Guid terminalGroupId, CancellationToken token = default) =>
            Interlocked.Increment(ref _reads) == 1
                ? throw new IOException("connection dropped")
                : inner.GetAllUnporcessedAttendancesAsync(terminalGroupId, token);

        /// <summary>
        /// The remaining members pass straight through to the wrapped repository.
        /// </summary>
        public Task<Attendance?> GetLastAttendanceAsync(Guid terminalGroupId, CancellationToken token = default) =>
            inner.GetLastAttendanceAsync(terminalGroupId, token);

        public Task SaveAsync(Attendance attendance, CancellationToken token = default) => inner.SaveAsync(attendance, token);
    }
}
