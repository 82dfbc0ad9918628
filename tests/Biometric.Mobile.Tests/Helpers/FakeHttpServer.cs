/*
 * Serves HTTP on a loopback port for tests. Every request goes to a handler supplied by the
 * caller, which picks a status code and a JSON body, and each request path is logged in arrival
 * order. A background loop handles one request at a time until the listener stops. FreePort also
 * picks ports for the other helpers.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Biometric.Mobile.Tests.Helpers;

/// <summary>
/// A loopback HTTP listener that answers every request through a handler and records the paths.
/// </summary>
public sealed class FakeHttpServer : IDisposable
{
    private readonly HttpListener _listener = new();
    /// <summary>
    /// Filled by the loop under a lock on the list itself.
    /// </summary>
    public List<string> Requests { get; } = new();
    public string Url { get; }

    public FakeHttpServer(Func<HttpListenerRequest, (int status, string body)> handler)
    {
        // The port comes from FreePort; the trailing slash is required for an HttpListener prefix.
        Url = $"http://127.0.0.1:{FreePort()}/";
        _listener.Prefixes.Add(Url);
        _listener.Start();
        // Runs in the background and handles requests one after another, so a slow handler delays
        // the next request.
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                // After Dispose closes the listener, this await throws and the loop ends.
                var context = await _listener.GetContextAsync();
                lock (Requests) Requests.Add(context.Request.Url!.AbsolutePath);
                var (status, body) = handler(context.Request);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                // Close sends the response and ends it.
                context.Response.Close();
            }
        });
    }

    public static int FreePort()
    {
        // Binding to port 0 lets the OS assign an unused port, which is read and then released
        // when the listener is disposed.
        using var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        return ((IPEndPoint)socket.LocalEndpoint).Port;
    }

    public void Dispose() => _listener.Close();
}
