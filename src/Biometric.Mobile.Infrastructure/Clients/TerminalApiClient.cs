/*
 * Sends ping and attendance requests over HTTP to the endpoint that Initialize takes from a
 * terminal's heartbeat. Both go through SendAsync, which returns success only for a success
 * status; otherwise it returns a failure text taken from the terminal's JSON body or from the
 * status line.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Infrastructure.Clients;

/// <summary>
/// Talks to a Get ID terminal at the address its heartbeat announced. Failures come back as Result
/// errors, never as exceptions.
/// </summary>
internal class TerminalApiClient : ITerminalApiClient
{
    /// <summary>
    /// Static, so every instance shares one client; the 5-second timeout surfaces as a
    /// TaskCanceledException, which SendAsync catches.
    /// </summary>
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(5) };
    /// <summary>
    /// Web defaults give camelCase names, so the payload goes out as id, employeeId, roleId and so
    /// on, and error bodies bind case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Null until Initialize runs; calls made before that fail with a terminal-not-found message.
    /// </summary>
    private Uri? _baseAddress;

    public void Initialize(ConnectionInfo connectionInfo)
    {
        _baseAddress = new Uri($"http://{connectionInfo.Address}:{connectionInfo.Port}/");
    }

    public Task<Result> TryPingAsync() =>
        SendAsync(() => new HttpRequestMessage(HttpMethod.Get, "ping"));

    public Task<Result> TryProcessAttendanceAsync(Attendance attendance, Guid pmid) =>
        SendAsync(() => new HttpRequestMessage(HttpMethod.Post, "attendances")
        {
            Content = JsonContent.Create(new
            {
                attendance.Id,
                attendance.EmployeeId,
                attendance.RoleId,
                attendance.TerminalGroupId,
                attendance.OpenedAt,
                attendance.ClosedAt,
                Pmid = pmid
            }, options: Json)
        });

    private async Task<Result> SendAsync(Func<HttpRequestMessage> createRequest)
    {
        if (_baseAddress is null)
            return Result.Failure("Терминал не найден");

        try
        {
            using var request = createRequest();
            request.RequestUri = new Uri(_baseAddress, request.RequestUri!);
            using var response = await Client.SendAsync(request);
            if (response.IsSuccessStatusCode)
                return Result.Success();

            var body = await response.Content.ReadAsStringAsync();
            string? message = null;
            try
            {
                // An empty or non-JSON body throws JsonException, which is ignored so that the
                // status line is used instead.
                message = JsonSerializer.Deserialize<TerminalError>(body, Json)?.Message;
            }
            catch (JsonException)
            {
            }

            return Result.Failure(message ?? $"{(int)response.StatusCode} {response.ReasonPhrase}");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return Result.Failure(ex.Message);
        }
    }

    private record TerminalError(string? Message);
}
