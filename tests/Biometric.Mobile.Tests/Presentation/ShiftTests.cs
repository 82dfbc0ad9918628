/*
 * Exercises the signed-in phone app against a local backend and an in-process terminal. For each
 * test, a fresh backend registers the account, and a new session logs in with the backend's phone
 * and password. Tests drive the session with text commands such as wifi, tap, select, back and
 * tab, and read the screen text these commands return. HearAsync makes the terminal send a
 * heartbeat and waits before re-rendering, so that discovery and uploads can act on it. The chosen
 * work point is checked through the stored CurrentTerminalGroupId preference.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Presentation.Features.Main.ChangeWorkPoint;
using Biometric.Mobile.Tests.Helpers;
using PhoneHost;
using Xunit;

namespace Biometric.Mobile.Tests.Presentation;

/// <summary>
/// Shifts, work points and logs from the phone stand-in, signed in, with the terminal stand-in.
/// </summary>
public class ShiftTests : IDisposable
{
    /// <summary>
    /// Group id expected once the bar work point is chosen, whether by hand or by the Sever-Bar
    /// network; it is compared as a string with the stored preference.
    /// </summary>
    private static readonly Guid BarGroup = Guid.Parse("22222222-2222-2222-2222-222222222222");

    private readonly Backend _backend = new();
    /// <summary>
    /// Collects what the phone writes; it is passed in wrapped by TextWriter.Synchronized so writes
    /// from other threads do not interleave, and the log-share test matches against it.
    /// </summary>
    private readonly StringWriter _phoneOutput = new();
    private readonly PhoneSession _session;

    public ShiftTests()
    {
        // xUnit constructors cannot be async, so registration and login block here; the account
        // must exist before the login commands run.
        _backend.RegisterAsync().GetAwaiter().GetResult();
        _session = App.Start(out _, _backend.ApiUrl, TextWriter.Synchronized(_phoneOutput));
        _session.RunAsync($"type 1 {Backend.Phone}", $"type 2 {Backend.Password}", "tap 4").GetAwaiter().GetResult();
    }

    public void Dispose()
    {
        _session.Dispose();
        _backend.Dispose();
    }

    private Task<string?> CurrentGroupAsync() => _session.Get<IPreferencesStorage>().GetAsync("CurrentTerminalGroupId");

    private async Task<string> HearAsync(TerminalHost terminal)
    {
        terminal.Heartbeat();
        // The half-second pause gives the app time to receive and act on the heartbeat before the
        // empty command returns the current screen.
        await Task.Delay(500);
        return await _session.RunAsync("");
    }

    [Fact]
    public async Task Shift_screen_shows_work_point_employee_role_wifi_and_terminal()
    {
        using var terminal = new TerminalHost();
        // No terminal has sent a heartbeat yet, so joining the hall network alone leaves the
        // terminal shown as Unavailable.
        Assert.Contains("Unavailable", await _session.RunAsync("wifi Sever-Hall"));

        var screen = await HearAsync(terminal);

        Assert.Contains("Текущая точка: Кафе Север / Кафе Север — Зал / Зал", screen);
        Assert.Contains("Иванов Иван Иванович", screen);
        Assert.Contains("Официант", screen);
        Assert.Contains("Connected", screen);
        Assert.Contains("Available", screen);
        Assert.DoesNotContain("Не выбрана точка для работы", screen);
    }

    [Fact]
    public async Task A_shift_opens_and_closes_on_the_terminal()
    {
        using var terminal = new TerminalHost();
        await _session.RunAsync("wifi Sever-Hall");
        await HearAsync(terminal);

        // The first tap opens a shift, and the terminal then holds exactly one record with no
        // close time; the second tap sets ClosedAt on that same single record.
        Assert.Contains("Закрыть смену", await _session.RunAsync("tap 3"));
        Assert.Null(Assert.Single(terminal.Received.Values).ClosedAt);

        Assert.Contains("Открыть смену", await _session.RunAsync("tap 3"));
        Assert.NotNull(Assert.Single(terminal.Received.Values).ClosedAt);
    }

    [Fact]
    public async Task An_offline_shift_is_uploaded_when_the_terminal_is_heard()
    {
        // No terminal is running yet, so the opened shift stays in the repository as unprocessed
        // for the hall group.
        await _session.RunAsync("wifi Sever-Hall", "tap 3");
        var attendances = _session.Get<IAttendanceRepository>();
        Assert.Single(await attendances.GetAllUnporcessedAttendancesAsync(TerminalHost.HallGroup));

        using var terminal = new TerminalHost();
        // The upload wakes on the heartbeat that the discovery records at the same moment, so it
        // may find the terminal only on the next one, as on a phone 5 s later.
        for (var i = 0; i < 20 && terminal.Received.IsEmpty; i++)
            await HearAsync(terminal);

        Assert.Single(terminal.Received.Values);
        Assert.Empty(await attendances.GetAllUnporcessedAttendancesAsync(TerminalHost.HallGroup));
    }

    [Fact]
    public async Task The_work_point_changes_by_hand()
    {
        await _session.RunAsync("wifi Sever-Hall", "tap 1");
        Assert.IsType<ChangeWorkPointPage>(_session.CurrentPage);

        await _session.RunAsync("select 2");
        Assert.Equal(BarGroup.ToString(), await CurrentGroupAsync());
        Assert.Contains("Кафе Север — Бар / Бар", await _session.RunAsync("back"));
    }

    [Fact]
    public async Task The_work_point_follows_the_wifi_and_is_checked_at_start()
    {
        await _session.RunAsync("wifi Sever-Bar");
        Assert.Equal(BarGroup.ToString(), await CurrentGroupAsync());

        // Forcing the hall group while the wifi still points at the bar, then rerunning startup on
        // the UI dispatcher, shows that startup derives the work point from the network again.
        await _session.Get<IPreferencesStorage>().SetAsync("CurrentTerminalGroupId", TerminalHost.HallGroup.ToString());
        var startup = _session.Get<IStartupServiceRunner>();
        await PhoneSession.Ui.Run(() => startup.Run());
        Assert.Equal(BarGroup.ToString(), await CurrentGroupAsync());
    }

    [Fact]
    public async Task Logs_of_today_are_shared()
    {
        await _session.RunAsync("tap 4");

        // The share action writes a [share] line naming the log file, whose name is matched with
        // today's local date in yyyyMMdd form.
        Assert.Matches($@"\[share\] .*app-{DateTime.Now:yyyyMMdd}\.log", _phoneOutput.ToString());
    }

    [Fact]
    public async Task History_tab_shows_its_placeholder()
    {
        Assert.Contains("Скоро здесь будет история явок", await _session.RunAsync("tab 2"));
    }
}
