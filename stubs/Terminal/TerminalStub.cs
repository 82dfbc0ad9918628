// Stand-in for the "Get ID" attendance terminal (no real terminal can be had here): HTTP endpoints + UDP heartbeat.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace Terminal;

public sealed record Attendance(Guid Id, Guid EmployeeId, Guid RoleId, Guid TerminalGroupId,
    DateTimeOffset OpenedAt, Guid Pmid, DateTimeOffset? ClosedAt = null); // closedAt may be null or omitted

public sealed record Heartbeat(Guid TerminalGroupId, string Address, int Port);

/// <summary>Attendances received, keyed by id (registered as a singleton in the app's services).</summary>
public sealed class AttendanceStore : ConcurrentDictionary<Guid, Attendance>;

public static class TerminalStub
{
    public const int HeartbeatPort = 58800;
    public static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(5);
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
        { RespectRequiredConstructorParameters = true, RespectNullableAnnotations = true };

    /// <summary>Configured app bound to 127.0.0.1:port, not started.</summary>
    public static WebApplication Build(Guid terminalGroupId, int port, TextWriter output)
    {
        var builder = WebApplication.CreateBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton<AttendanceStore>();
        var app = builder.Build();
        app.Urls.Add($"http://127.0.0.1:{port}");
        var log = TextWriter.Synchronized(output);

        app.MapGet("/ping", () => Results.Text("pong"));
        app.MapPost("/attendances", async (HttpRequest request, AttendanceStore store) =>
        {
            Attendance? a;
            try { a = await request.ReadFromJsonAsync<Attendance>(Json); }
            catch (Exception e) when (e is JsonException or InvalidOperationException)
            { return Results.BadRequest(new { message = $"Malformed attendance: {e.Message}" }); }
            if (a is null) return Results.BadRequest(new { message = "Malformed attendance: empty body" });
            if (a.TerminalGroupId != terminalGroupId)
                return Results.BadRequest(new { message = $"Attendance belongs to another terminal group ({a.TerminalGroupId}); this terminal serves {terminalGroupId}" });
            store[a.Id] = a;
            log.WriteLine($"{(a.ClosedAt is null ? "OPEN " : "CLOSE")} attendance {a.Id} employee {a.EmployeeId} role {a.RoleId} opened {a.OpenedAt:O} closed {(a.ClosedAt is { } c ? c.ToString("O") : "-")}");
            return Results.Ok();
        });
        return app;
    }

    public static byte[] HeartbeatBytes(Guid terminalGroupId, int port) =>
        JsonSerializer.SerializeToUtf8Bytes(new Heartbeat(terminalGroupId, "127.0.0.1", port), Json);

    /// <summary>Sends a heartbeat to 127.0.0.1:udpPort (loopback only) now and every 5 s until cancelled.</summary>
    public static async Task RunHeartbeatAsync(Guid terminalGroupId, int port, CancellationToken ct, int udpPort = HeartbeatPort)
    {
        using var udp = new UdpClient(AddressFamily.InterNetwork);
        var target = new IPEndPoint(IPAddress.Loopback, udpPort);
        var bytes = HeartbeatBytes(terminalGroupId, port);
        using var timer = new PeriodicTimer(HeartbeatInterval);
        try
        {
            do
            {
                try { await udp.SendAsync(bytes, target, ct); }
                catch (SocketException) { /* nobody listening: keep going */ }
            } while (await timer.WaitForNextTickAsync(ct));
        }
        catch (OperationCanceledException) { }
    }
}
