/*
 * Runs the whole app in a PhoneSession against a local integration server. Screens are driven by
 * commands such as type, tap and refresh, and by the dialog answers y, n and ok. Tests that need
 * an account register the phone through the server's API first. They check the rendered screen
 * text, the current page or shell, and the app's repositories and preferences reached through the
 * session's services. xUnit creates a new instance for each test, so each test gets its own server
 * and session, and both are disposed afterwards.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Presentation.Features.Auth.Registration;
using Biometric.Mobile.Presentation.Features.Main.TimeControl;
using Biometric.Mobile.Presentation.Shells;
using Biometric.Mobile.Tests.Helpers;
using PhoneHost;
using Xunit;

namespace Biometric.Mobile.Tests.Presentation;

/// <summary>
/// Sign-in, sign-up, refresh and the profile, from the phone stand-in against the integration
/// server stand-in.
/// </summary>
public class AccountTests : IDisposable
{
    private readonly Backend _backend = new();
    /// <summary>
    /// Collects the session's output, such as launcher calls, for assertions; it is wrapped as
    /// synchronized so writes from other threads are safe.
    /// </summary>
    private readonly StringWriter _phoneOutput = new();
    private readonly PhoneSession _session;

    /// <summary>
    /// The session is pointed at this test's server URL; the app-data folder path is discarded.
    /// </summary>
    public AccountTests() => _session = App.Start(out _, _backend.ApiUrl, TextWriter.Synchronized(_phoneOutput));

    public void Dispose()
    {
        // The session is disposed before the server it talks to.
        _session.Dispose();
        _backend.Dispose();
    }

    /// <summary>
    /// Fields 1 and 2 take the phone and password, and control 4 submits.
    /// </summary>
    private Task<string> LogInAsync(string password = Backend.Password) =>
        _session.RunAsync($"type 1 {Backend.Phone}", $"type 2 {password}", "tap 4");

    [Fact]
    public async Task Login_checks_the_form_then_the_server()
    {
        await _backend.RegisterAsync();

        // A short phone and then an empty password are rejected by the form checks.
        Assert.Contains("Телефон должен содержать 11 цифр", await _session.RunAsync("type 1 +7912", "tap 4"));
        Assert.Contains("Введите пароль", await _session.RunAsync($"type 1 {Backend.Phone}", "tap 4"));
        // A wrong password reaches the server, which refuses it.
        Assert.Contains("Неверный телефон или пароль", await LogInAsync("wrong-password"));

        await LogInAsync();
        // A successful login swaps the window's root page for MainShell.
        Assert.IsType<MainShell>(_session.Window.Page);
    }

    [Fact]
    public async Task Registration_link_is_checked_before_sign_up_starts()
    {
        await _session.RunAsync("tap 5");
        // The link is checked in steps: empty, no scheme, then a registration code too short to be
        // valid.
        Assert.Contains("Введите ссылку", await _session.RunAsync("tap 2"));
        Assert.Contains("Не указан протокол", await _session.RunAsync("type 1 example.com/join", "tap 2"));
        Assert.Contains("Неправильный код регистрации", await _session.RunAsync("type 1 https://example.com/join?registration_code=12", "tap 2"));

        // Setting IsLoggedIn directly makes the valid link be refused because someone is already
        // signed in.
        await _session.Get<IPreferencesStorage>().SetAsync("IsLoggedIn", true);
        Assert.Contains("Вы уже вошли", await _session.RunAsync($"type 1 {Backend.RegistrationLink}", "tap 2"));

        await _session.Get<IPreferencesStorage>().SetAsync("IsLoggedIn", false);
        // With the flag cleared, the same link, still in the field, moves on to the registration
        // page.
        await _session.RunAsync("tap 2");
        Assert.IsType<RegistrationPage>(_session.CurrentPage);
    }

    [Fact]
    public async Task Sign_up_asks_a_code_confirms_it_and_creates_the_user()
    {
        // Enters the link, then the phone, then asks for a code.
        await _session.RunAsync("tap 5", $"type 1 {Backend.RegistrationLink}", "tap 2", $"type 2 {Backend.Phone}", "tap 3");
        Assert.IsType<VerificationCodePage>(_session.CurrentPage);

        await _session.RunAsync("tap 3");
        // tap 3 on the code page makes the launcher open a link, which shows up in the session
        // output.
        Assert.Contains("[launcher] open https://t.me/", _phoneOutput.ToString());

        // Empty and non-digit codes are refused by the form.
        Assert.Contains("Введите код", await _session.RunAsync("tap 4"));
        Assert.Contains("Код может содержать только цифры", await _session.RunAsync("type 2 12a", "tap 4"));
        // The wrong code is picked so that it always differs from the one the server printed.
        var wrong = _backend.LastCode == "000000" ? "111111" : "000000";
        Assert.Contains("Неверный код", await _session.RunAsync($"type 2 {wrong}", "tap 4"));
        // LastCode is read from the server output, so this is the code just issued.
        await _session.RunAsync($"type 2 {_backend.LastCode}", "tap 4");
        Assert.IsType<CreatePasswordPage>(_session.CurrentPage);

        // Password and its repeat, then submit.
        await _session.RunAsync($"type 2 {Backend.Password}", $"type 3 {Backend.Password}", "tap 5");
        Assert.IsType<TimeControlPage>(_session.CurrentPage);
        // After sign-up the app holds the two work points the server returns.
        Assert.Equal(2, (await _session.Get<IWorkPointRepository>().GetAllWorkPoints()).Count());
        var workPoint = (await _session.Get<IWorkPointRepository>().GetAllWorkPoints()).First();
        Assert.Equal("Официант", (await _session.Get<IEmployeeDataRepository>().GetMainRoleByNetworkId(workPoint.NetworkId))!.Name);
    }

    [Fact]
    public async Task Pull_to_refresh_brings_the_work_points_back()
    {
        await _backend.RegisterAsync();
        await LogInAsync();
        // The tables are emptied so the refresh has to fetch the points again.
        await _session.Get<IDbCleanner>().CleanAllTables();

        // No refreshing marker in the render means the refresh has finished by the time RunAsync
        // returns.
        Assert.DoesNotContain("(refreshing...)", await _session.RunAsync("refresh"));

        Assert.Equal(2, (await _session.Get<IWorkPointRepository>().GetAllWorkPoints()).Count());
    }

    [Fact]
    public async Task Profile_lists_networks_and_leaves_one_after_asking()
    {
        await _backend.RegisterAsync();
        await LogInAsync();

        Assert.Contains("Кафе Север", await _session.RunAsync("tap 2"));
        // Answering n keeps the network; answering y and then ok removes it.
        Assert.Contains("Кафе Север", await _session.RunAsync("tap 2", "n"));
        Assert.DoesNotContain("Кафе Север", await _session.RunAsync("tap 2", "y", "ok"));
        // Leaving it empties the local work points.
        Assert.Empty(await _session.Get<IWorkPointRepository>().GetAllWorkPoints());
    }

    [Fact]
    public async Task Logout_asks_first_and_login_works_again()
    {
        await _backend.RegisterAsync();
        await LogInAsync();

        // tap 2 opens the profile and tap 3 asks to log out; n keeps the session.
        await _session.RunAsync("tap 2", "tap 3", "n");
        Assert.IsType<MainShell>(_session.Window.Page);
        await _session.RunAsync("tap 3", "y");
        Assert.IsType<GuestShell>(_session.Window.Page);
        // Logging out leaves an empty access token in preferences.
        Assert.Equal(string.Empty, await _session.Get<IPreferencesStorage>().GetAsync("AccessToken"));

        await LogInAsync();
        Assert.IsType<MainShell>(_session.Window.Page);
    }

    [Fact]
    public async Task Deleting_the_account_asks_first_and_removes_it_on_the_server()
    {
        await _backend.RegisterAsync();
        await LogInAsync();

        // tap 4 on the profile asks to delete the account; n keeps everything.
        await _session.RunAsync("tap 2", "tap 4", "n");
        Assert.IsType<MainShell>(_session.Window.Page);
        // y confirms, ok dismisses the notice, and the app returns to GuestShell.
        await _session.RunAsync("tap 4", "y", "ok");
        Assert.IsType<GuestShell>(_session.Window.Page);

        // With the account deleted on the server, the same login is refused.
        Assert.Contains("Неверный телефон или пароль", await LogInAsync());
    }
}
