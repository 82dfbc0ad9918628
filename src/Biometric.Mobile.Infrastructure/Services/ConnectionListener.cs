/*
 * Watches the local network for UDP heartbeats. Each datagram is read as camel-case JSON
 * ConnectionInfo and handed to ConnectionInfoRecieved, and 15 seconds without one raises
 * ConnectionLost. ExecuteAsync runs the receive loop until the host's token is cancelled, while
 * Resume binds the socket and Suspend closes it, so Resume must run before anything is received.
 * The loop and those two methods share _client and _suspended across threads, and both callbacks
 * run on the thread pool so handlers never hold up the next receive.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using System.Text.Json;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.Infrastructure.Services;

internal class ConnectionListener : IConnectionListener, IBackgroundService, IAsyncDisposable
{
    private readonly ILogger<ConnectionListener> _logger;
    private const int Port = 58800;
    /// <summary>
    /// This is the longest silence allowed between datagrams, and the timer restarts for each
    /// receive.
    /// </summary>
    private readonly TimeSpan HeartbeatTimeout = TimeSpan.FromSeconds(15);

    private UdpClient? _client;
    private volatile bool _suspended;            // on PoS screen toggle
    private CancellationToken _token;            // outer token (the app's shutdown token)

    /// <summary>
    /// The no-op defaults let the loop invoke these without subscribers. Assigning a handler
    /// replaces the previous one instead of adding to it.
    /// </summary>
    public Action<ConnectionInfo> ConnectionInfoRecieved { get; set; } = _ => { };
    public Action ConnectionLost { get; set; } = () => { };

    public ConnectionListener(ILogger<ConnectionListener> logger)
    {
        _logger = logger;
    }

    public async Task ExecuteAsync(CancellationToken token)
    {
        _token = token;

        while (!token.IsCancellationRequested)
        {
            try
            {
                var client = _client;                           // Suspend may null the field meanwhile
                if (_suspended || client is null)
                {
                    // This delay ignores the token, so a shutdown is noticed within about 200 ms.
                    await Task.Delay(200);                      // idle spin while inactive
                    continue;
                }

                // Client is assumed to have been bound by Resume
                using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
                // A new linked source each iteration cancels on shutdown or after 15 s of silence.
                // For example, datagrams every 5 s never trip it, while a 40 s gap raises
                // ConnectionLost twice, at 15 s and at 30 s.
                cts.CancelAfter(HeartbeatTimeout);              // per‑heartbeat timeout
                var udpReceiveResult = await client.ReceiveAsync(cts.Token);

                // Malformed JSON throws into the general catch below, which logs the error and
                // pauses 5 s before listening again.
                var messageJson = Encoding.UTF8.GetString(udpReceiveResult.Buffer);
                var info = JsonSerializer.Deserialize<ConnectionInfo>(messageJson,
                               new JsonSerializerOptions
                               { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });
                // A datagram holding the JSON literal null deserializes to null and is dropped
                // without raising an event.
                if (info is null) continue;

                // This is fire-and-forget, so handler exceptions never reach this loop. Handlers
                // for consecutive datagrams may overlap or run out of order.
                _ = Task.Run(() => ConnectionInfoRecieved?.Invoke(info));
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                // Heartbeat timed out → treat as disconnect
                _logger.LogWarning($"Connection lost");
                _ = Task.Run(() => ConnectionLost?.Invoke());
            }
            catch (ObjectDisposedException)
            {
                // Suspend() disposed the UDP client while blocked – benign
            }
            catch (SocketException ex)
            {
                // e.g., wait until network interface comes up
                _logger.LogWarning(ex, "Error occured while listening udp");
                // SuppressThrowing lets a shutdown during the back-off end the wait quietly, so
                // the while condition can then stop the loop.
                await Task.Delay(TimeSpan.FromSeconds(5), token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }
            catch (Exception ex)
            {
                // OperationCanceledException also lands here at shutdown, because the filter above
                // rejects it. The delay then returns at once and the loop ends.
                _logger.LogWarning(ex, "Error occured while listening udp");
                await Task.Delay(TimeSpan.FromSeconds(5), token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }
        }

        // final cleanup when the host shuts the app
        SafeClose();
    }

    // ---------- IBackgroundService API ----------
    public void Suspend()
    {
        _logger.LogInformation("ConnectionListener suspend");
        // The flag is set before closing so that TryOpen refuses to reopen and the loop idles
        // instead of receiving.
        _suspended = true;
        // Closing aborts any pending ReceiveAsync, and the resulting exception is absorbed by the
        // catch blocks in ExecuteAsync.
        SafeClose();
    }

    public void Resume()
    {
        _logger.LogInformation("ConnectionListener resume");
        // The flag is cleared first because TryOpen returns early while suspended.
        _suspended = false;
        // If binding fails, _client stays null and the loop idles until Resume is called again.
        TryOpen();
    } 

    // ---------- IAsyncDisposable ----------
    public ValueTask DisposeAsync()
    {
        SafeClose();
        return ValueTask.CompletedTask;
    }

    // ---------- internal helpers ----------
    private void TryOpen()
    {
        // This guard makes repeated Resume calls keep the existing socket rather than bind the
        // port a second time.
        if (_suspended || _client is not null) return;

        UdpClient? client = null;
        try
        {
            client = new UdpClient(AddressFamily.InterNetwork)
            {
                EnableBroadcast = true
            };

            client.Client.SetSocketOption(
                SocketOptionLevel.IP,
                SocketOptionName.IpTimeToLive,  // TTL
                optionValue: true);                   // 1 = LAN only

            // Explicitly listen on all IPv4 interfaces
            client.Client.Bind(new IPEndPoint(IPAddress.Any, Port));

            // The socket is published only after a successful bind, so the loop never reads from
            // an unbound socket.
            _client = client;

            _logger.LogInformation("UDP socket bound on 0.0.0.0:{port}", Port);
        }
        catch (Exception ex)
        {
            // Disposing here releases a half-configured socket, so a failed attempt holds no
            // handle or port.
            client?.Dispose();
            _logger.LogWarning(ex, "Failed to open UDP socket; will retry later");
        }
    }

    /// <summary>
    /// Close and Dispose each sit in their own try, so a throw from one cannot skip the other or
    /// leave the field set. Once _client is null, repeated calls do nothing.
    /// </summary>
    private void SafeClose()
    {
        try { _client?.Close(); } catch {/* ignored */ }
        try { _client?.Dispose(); } catch { /* ignored */ }
        // Clearing the field lets TryOpen create a new socket on the next Resume.
        _client = null;
    }
}
