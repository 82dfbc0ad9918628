using System.Net.Http.Json;
using System.Text.RegularExpressions;
using IntegrationServer;
using Microsoft.AspNetCore.Builder;

namespace Biometric.Mobile.Tests.Helpers;

/// <summary>
/// The integration server stand-in, started in the test on a free loopback port.
/// </summary>
public sealed class Backend : IDisposable
{
    public const string RegistrationLink = "https://example.com/join?registration_code=aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee";
    public const string Phone = "+79123456789";
    public const string Password = "secret123";

    private readonly WebApplication _server;
    private readonly StringWriter _output = new();

    public string ApiUrl { get; }

    public Backend()
    {
        var url = $"http://127.0.0.1:{FakeHttpServer.FreePort()}";
        _server = IntegrationServerApp.Build(["--urls", url], TextWriter.Synchronized(_output));
        _server.StartAsync().GetAwaiter().GetResult();
        ApiUrl = url + "/api/0/";
    }

    /// <summary>
    /// The last verification code the server printed (its stand-in for the Telegram bot).
    /// </summary>
    public string LastCode => Regex.Matches(_output.ToString(), @"Verification code for \S+: (\d+)")[^1].Groups[1].Value;

    /// <summary>
    /// Signs the phone up straight through the server's API.
    /// </summary>
    public async Task RegisterAsync()
    {
        using var client = new HttpClient { BaseAddress = new Uri(ApiUrl + "mobile_client/") };
        (await client.PostAsJsonAsync("phone/create_code/", new { phone = Phone })).EnsureSuccessStatusCode();
        var confirm = await client.PostAsJsonAsync("phone/confirm_code/", new { phone = Phone, code = LastCode });
        var token = (await confirm.Content.ReadFromJsonAsync<Dictionary<string, string>>())!["token"];
        using var request = new HttpRequestMessage(HttpMethod.Post, "registration/create_user/")
        {
            Content = JsonContent.Create(new { password = Password, registrationCode = "aaaaaaaa-bbbb-cccc-dddd-eeeeeeeeeeee" })
        };
        request.Headers.TryAddWithoutValidation("Authorization", token);
        (await client.SendAsync(request)).EnsureSuccessStatusCode();
    }

    public void Dispose() => _server.StopAsync().GetAwaiter().GetResult();
}
