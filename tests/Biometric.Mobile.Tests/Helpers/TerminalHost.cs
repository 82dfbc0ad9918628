/*
 * Runs a terminal web app built by TerminalStub for one terminal group on its own free loopback
 * port. It starts in the constructor and stops on dispose. Tests reach the attendances it accepted
 * through Received, which is taken from the app's services.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Terminal;

namespace Biometric.Mobile.Tests.Helpers;

/// <summary>
/// The Get ID terminal stand-in on a free loopback port; Heartbeat sends one UDP heartbeat to the
/// app's listener.
/// </summary>
public sealed class TerminalHost : IDisposable
{
    public static readonly Guid HallGroup = Guid.Parse("11111111-1111-1111-1111-111111111111");

    private readonly WebApplication _app;

    public Guid TerminalGroupId { get; }
    /// <summary>
    /// The initializer runs before the constructor body, so Build already gets this port.
    /// </summary>
    public int Port { get; } = FakeHttpServer.FreePort();
    public AttendanceStore Received => _app.Services.GetRequiredService<AttendanceStore>();

    public TerminalHost(Guid? terminalGroupId = null)
    {
        // Without an id, the fixed HallGroup is used.
        TerminalGroupId = terminalGroupId ?? HallGroup;
        _app = TerminalStub.Build(TerminalGroupId, Port, TextWriter.Null);
        _app.StartAsync().GetAwaiter().GetResult();
    }

    public void Heartbeat()
    {
        using var udp = new UdpClient();
        // The bytes are built from the group id and this host's HTTP port, and are sent to the
        // listener port that TerminalStub defines.
        udp.Send(TerminalStub.HeartbeatBytes(TerminalGroupId, Port), new IPEndPoint(IPAddress.Loopback, TerminalStub.HeartbeatPort));
    }

    public void Dispose() => _app.StopAsync().GetAwaiter().GetResult();
}
