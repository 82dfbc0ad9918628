/*
 * Checks app start-up and lifecycle. A signed-out start shows the guest shell with the login page,
 * stores a device id and name, and records the applied migrations in the app database. Sleep and
 * resume free and then retake the UDP heartbeat port. A faulted task that nobody observes is
 * written to a log under the app data folder.
 */
using System.Net;
using System.Net.Sockets;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Presentation.Features.Auth.Login;
using Biometric.Mobile.Presentation.Shells;
using Biometric.Mobile.Tests.Helpers;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Biometric.Mobile.Tests.Presentation;

public class StartTests
{
    [Fact]
    public async Task Start_migrates_fills_device_data_and_shows_login_when_signed_out()
    {
        using var session = App.Start(out var appData);

        Assert.IsType<GuestShell>(session.Window.Page);
        Assert.IsType<LoginPage>(session.CurrentPage);
        var preferences = session.Get<IPreferencesStorage>();
        Assert.True(Guid.TryParse(await preferences.GetAsync("Pmid"), out _));
        Assert.False(string.IsNullOrEmpty(await preferences.GetAsync("DeviceName")));

        using var connection = new SqliteConnection($"Data Source={Path.Combine(appData, "app.db")}");
        connection.Open();
        using var command = new SqliteCommand("SELECT count(*) FROM MigrationsHistory", connection);
        // The history table must hold exactly four rows, so adding a migration changes this
        // expected count.
        Assert.Equal(4L, command.ExecuteScalar());
    }

    [Fact]
    public async Task Sleep_and_resume_release_and_retake_the_heartbeat_port()
    {
        using var session = App.Start(out _);
        // A failed bind on port 58800 means the app holds the port; after sleep the bind succeeds.
        Assert.False(CanBindHeartbeatPort());

        await session.ExecuteAsync("sleep");
        Assert.True(CanBindHeartbeatPort());

        await session.ExecuteAsync("resume");
        Assert.False(CanBindHeartbeatPort());
    }

    [Fact]
    public void Unobserved_task_exceptions_are_logged_to_the_app_data_folder()
    {
        using var session = App.Start(out var appData);

        FaultAndForget();
        // Collecting and then running finalizers makes the runtime raise UnobservedTaskException
        // for the unreachable faulted task, which is what gets written to the log file.
        GC.Collect();
        GC.WaitForPendingFinalizers();

        Assert.Contains("marker for the exception log", File.ReadAllText(Path.Combine(appData, "logs", "unobserved.log")));
    }

    private static void FaultAndForget() =>
        Task.Run(() => throw new InvalidOperationException("marker for the exception log")).ContinueWith(_ => { }).Wait();

    private static bool CanBindHeartbeatPort()
    {
        try
        {
            // Binds on any address and releases at once; a SocketException means something else
            // already holds the port.
            using var client = new UdpClient(new IPEndPoint(IPAddress.Any, 58800));
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
