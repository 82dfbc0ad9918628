// Stand-in for the "Get ID" attendance terminal (no real terminal can be had here): parses args, builds, heartbeats, runs.
using Terminal;

if (args.Length < 1 || !Guid.TryParse(args[0], out var group) || (args.Length > 1 && !int.TryParse(args[1], out _)))
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/Terminal -- <terminalGroupId guid> [httpPort=5080]");
    return 2;
}
var port = args.Length > 1 ? int.Parse(args[1]) : 5080;
var app = TerminalStub.Build(group, port, Console.Out);
Console.WriteLine($"Get ID terminal stub, group {group}: HTTP http://127.0.0.1:{port}, heartbeat UDP -> 127.0.0.1:{TerminalStub.HeartbeatPort} every 5 s (Ctrl+C to stop)");
var heartbeat = TerminalStub.RunHeartbeatAsync(group, port, app.Lifetime.ApplicationStopping);
await app.RunAsync();
await heartbeat;
return 0;
