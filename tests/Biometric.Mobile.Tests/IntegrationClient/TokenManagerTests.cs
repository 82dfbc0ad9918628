/*
 * Tests IntegrationApiClient and the access token provider from AddApplication against a
 * FakeHttpServer, asserting the requested paths in order. Each test stores a token and its update
 * time in in-memory preferences. The recorded requests then show whether the client used the token
 * as is, refreshed it first, logged in again with the stored phone and password, or retried once
 * after a refusal. Two tests check how server errors become failure messages.
 */
using System.Net;
using Biometric.Mobile.ApplicationLayer;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Constants;
using Biometric.Mobile.IntegrationClient;
using Biometric.Mobile.Tests.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Biometric.Mobile.Tests.IntegrationClient;

/// <summary>
/// Drives IntegrationApiClient and its token manager against a loopback server.
/// </summary>
public class TokenManagerTests
{
    /// <summary>
    /// Shared by the provider and the tests, so the tokens the client writes can be read back from
    /// Values.
    /// </summary>
    private readonly InMemoryPreferences _preferences = new();

    private IntegrationApiClient Client(FakeHttpServer server)
    {
        // The base address comes from this process-wide variable, which is pointed at this test's
        // server.
        Environment.SetEnvironmentVariable("BIOMETRIC_INTEGRATION_URL", server.Url + "api/0/");
        // The stored phone and password are what a fallback login can use.
        _preferences.Values["Pmid"] = Guid.NewGuid().ToString();
        _preferences.Values["DeviceName"] = "Pixel";
        _preferences.Values["Phone"] = "+79123456789";
        _preferences.Values["Password"] = "secret123";
        // Only the provider comes from the container; the client is built by hand around it.
        var provider = new ServiceCollection().AddApplication().AddSingleton<IPreferencesStorage>(_preferences)
            .BuildServiceProvider().GetRequiredService<IAccesTokenProvider>();
        return new IntegrationApiClient(provider);
    }

    /// <summary>
    /// Login returns access new. Refresh returns refreshed, or 401 when refreshWorks is false. The
    /// roles endpoint accepts only the bearer tokens young, refreshed and new, and any other token
    /// gets 401. Unknown paths get 404.
    /// </summary>
    private static (int, string) Answer(HttpListenerRequest request, bool refreshWorks = true) => request.Url!.AbsolutePath switch
    {
        "/api/0/mobile_client/token/" => (200, """{"access":"new","refresh":"new-refresh"}"""),
        "/api/0/mobile_client/token/refresh/" => refreshWorks ? (200, """{"access":"refreshed"}""") : (401, """{"message":"expired"}"""),
        "/api/0/mobile_client/my_roles/" => request.Headers["Authorization"] is "Bearer young" or "Bearer refreshed" or "Bearer new"
            ? (200, "[]") : (401, """{"message":"bad token"}"""),
        _ => (404, "{}")
    };

    private void StoreToken(string access, DateTime updatedAt)
    {
        _preferences.Values["AccessToken"] = access;
        _preferences.Values["RefreshToken"] = "refresh";
        // The update time is written with DateTime.ToString under the current culture, and it
        // decides whether the stored token counts as recent.
        _preferences.Values[PreferenceKeys.AccessTokenUpdateDate] = updatedAt.ToString();
    }

    [Fact]
    public async Task A_young_token_is_used_as_stored()
    {
        using var server = new FakeHttpServer(r => Answer(r));
        var client = Client(server);
        // Stored just now, so no refresh happens and the only request is the roles call.
        StoreToken("young", DateTime.Now);

        Assert.True((await client.GetRolesAsync()).IsSuccess);
        Assert.Equal(["/api/0/mobile_client/my_roles/"], server.Requests);
    }

    [Fact]
    public async Task An_old_token_is_refreshed_and_saved()
    {
        using var server = new FakeHttpServer(r => Answer(r));
        var client = Client(server);
        // Two days old, so the client refreshes before the call and stores the new access token.
        StoreToken("young", DateTime.Now.AddDays(-2));

        Assert.True((await client.GetRolesAsync()).IsSuccess);
        Assert.Equal(["/api/0/mobile_client/token/refresh/", "/api/0/mobile_client/my_roles/"], server.Requests);
        Assert.Equal("refreshed", _preferences.Values["AccessToken"]);
    }

    [Fact]
    public async Task A_refused_refresh_falls_back_to_the_stored_login()
    {
        using var server = new FakeHttpServer(r => Answer(r, refreshWorks: false));
        var client = Client(server);
        // The refresh gets 401, so the client logs in with the stored phone and password, saves
        // both new tokens, then calls roles with the access token new.
        StoreToken("old", DateTime.Now.AddDays(-2));

        Assert.True((await client.GetRolesAsync()).IsSuccess);
        Assert.Equal(["/api/0/mobile_client/token/refresh/", "/api/0/mobile_client/token/", "/api/0/mobile_client/my_roles/"], server.Requests);
        Assert.Equal(("new", "new-refresh"), (_preferences.Values["AccessToken"], _preferences.Values["RefreshToken"]));
    }

    [Fact]
    public async Task A_refused_token_is_retried_once_with_a_fresh_one()
    {
        using var server = new FakeHttpServer(r => Answer(r));
        var client = Client(server);
        // A recent but rejected token: the first roles call gets 401, the token is refreshed, and
        // the call repeats once with refreshed.
        StoreToken("revoked", DateTime.Now);

        Assert.True((await client.GetRolesAsync()).IsSuccess);
        Assert.Equal(["/api/0/mobile_client/my_roles/", "/api/0/mobile_client/token/refresh/", "/api/0/mobile_client/my_roles/"], server.Requests);
    }

    [Fact]
    public async Task A_failed_organization_page_fails_the_work_points()
    {
        // The networks call succeeds with one network but every other path answers 500, so
        // fetching that network's points fails and the server message becomes the error.
        using var server = new FakeHttpServer(r => r.Url!.AbsolutePath == "/api/0/mobile_client/available_networks/"
            ? (200, $$"""[{"networkUuid":"{{Guid.NewGuid()}}","networkName":"Cafe","employeeUuid":"{{Guid.NewGuid()}}"}]""")
            : (500, """{"message":"Server error"}"""));
        var client = Client(server);
        StoreToken("young", DateTime.Now);

        Assert.Equal("Server error", (await client.GetWorkPointsAsync()).Error);
    }

    [Fact]
    public async Task A_non_success_answer_fails_with_the_server_message()
    {
        // Every path answers 400 with a message, and the client returns that message as the error.
        using var server = new FakeHttpServer(r => (400, """{"message":"Неверный код"}"""));
        var client = Client(server);

        var result = await client.ConfirmVerificationCodeAsync(Biometric.Mobile.Core.ValueObjects.Phone.Create("+79123456789").Value, "1");
        Assert.Equal("Неверный код", result.Error);
    }
}
