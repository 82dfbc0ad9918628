/*
 * Watches Android Wi-Fi connectivity in the background and sends each change of connected flag or
 * SSID to ConnectionInfoRecieved on the main thread. WifiCallback gets network callbacks from
 * ConnectivityManager, keeps the latest connected flag in LastState and wakes the waiting loop
 * through its event. ExecuteAsync asks for location permission, registers the callback, reports
 * the starting state once, and then loops. On each wake the loop reads the flag from the callback
 * and the SSID and BSSID from WifiManager, and reports only when the state differs from
 * _lastState. After the token is cancelled the loop ends and the callback is unregistered.
 */
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Biometric.Mobile.ApplicationLayer.Common;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;

namespace Biometric.Mobile.Presentation.Platforms.Android.Services;

public sealed class WifiCallback : ConnectivityManager.NetworkCallback
{
    /// <summary>
    /// Every callback that changes LastState sets this event, and ExecuteAsync waits on it to learn
    /// that something changed.
    /// </summary>
    private readonly CoalescingAsyncAutoResetEvent _eventAwaiter = new();
    private readonly ConnectivityManager _cm;

    public CoalescingAsyncAutoResetEvent EventAwaiter => _eventAwaiter;
    public bool LastState { get; private set; }

    public WifiCallback(ConnectivityManager cm) => _cm = cm;

    public override void OnAvailable(Network network)
    {
        // Only networks that report the Wi-Fi transport set the flag, and null capabilities are
        // ignored.
        if (_cm.GetNetworkCapabilities(network)
               ?.HasTransport(TransportType.Wifi) == true)
        {
            // LastState changes before the event is set, so a waiter that wakes straight away
            // reads the new value.
            LastState = true;
            _eventAwaiter.Set();
        }
    }

    public override void OnLost(Network network)
    {
        // Clears the flag for the lost network without checking its transport.
        LastState = false;
        _eventAwaiter.Set();
    }

    public override void OnCapabilitiesChanged(
        Network network, NetworkCapabilities caps)
    {
        // A capability change on a Wi-Fi network marks the device as connected and wakes the loop,
        // which then reads the SSID again.
        if (caps.HasTransport(TransportType.Wifi))
        {
            LastState = true;
            _eventAwaiter.Set();
        }
    }
}

public class AndroidWifiStateListener : IWifiStateListener, IBackgroundService
{
    /// <summary>
    /// Starts as a no-op, so Invoke works before anyone subscribes.
    /// </summary>
    public Action<WifiStateInfo> ConnectionInfoRecieved { get; set; } = info => { };

    private ConnectivityManager? _cm;
    private WifiManager? _wifi;
    /// <summary>
    /// Holds the last state reported to subscribers, and only its SSID and connected flag are
    /// compared.
    /// </summary>
    private WifiStateInfo? _lastState;

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    public async Task ExecuteAsync(CancellationToken token)
    {
        var st = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        if (st != PermissionStatus.Granted)
        {
            await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }

        _cm = (ConnectivityManager?)global::Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
        _wifi = (WifiManager?)global::Android.App.Application.Context.GetSystemService(Context.WifiService);

        var req = new NetworkRequest.Builder()
                     .AddTransportType(TransportType.Wifi)
                     .Build();

        var callback = new WifiCallback(_cm);
        // The callback is registered before the starting state is read, so a change in between
        // still sets the event and the loop picks it up.
        _cm.RegisterNetworkCallback(req, callback);

        var wifiStateInfo = new WifiStateInfo();
        // The starting state counts as connected only when the active network uses the Wi-Fi
        // transport.
        if (_cm.ActiveNetwork != null &&
            _cm.GetNetworkCapabilities(_cm.ActiveNetwork)?.HasTransport(TransportType.Wifi) == true)
        {
            wifiStateInfo.IsConnected = true;
            wifiStateInfo.Ssid = TryGetSsid();
            wifiStateInfo.Bssid = TryGetBssid();
        }
        else
        {
            wifiStateInfo.IsConnected = false;
            wifiStateInfo.Ssid = null;
            wifiStateInfo.Bssid = null;
        }

        Invoke(wifiStateInfo);

        // A separate object, because the loop keeps changing wifiStateInfo.
        _lastState = new()
        {
            IsConnected = wifiStateInfo.IsConnected,
            Ssid = wifiStateInfo.Ssid,
            Bssid = wifiStateInfo.Bssid
        };

        while (!token.IsCancellationRequested)
        {
            try
            {
                // Cancellation wakes the wait without throwing, and the loop then ends.
                await callback.EventAwaiter.WaitAsync(token).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);

                // The connected flag comes from the callback, but the SSID and BSSID are read
                // fresh from WifiManager.
                wifiStateInfo.IsConnected = callback.LastState;
                wifiStateInfo.Ssid = TryGetSsid();
                wifiStateInfo.Bssid = TryGetBssid();

                // A wake with nothing new, or a BSSID change within the same SSID, ends here and
                // reports nothing.
                if (_lastState!.Ssid == wifiStateInfo.Ssid &&
                    _lastState!.IsConnected == wifiStateInfo.IsConnected)
                {
                    continue;
                }

                _lastState.Ssid = wifiStateInfo.Ssid;
                _lastState.IsConnected = wifiStateInfo.IsConnected;

                Invoke(wifiStateInfo);
            }
            catch (Exception)
            {
                // On any failure, subscribers are told the device is disconnected, and _lastState
                // says so too, so the next real state is reported.
                wifiStateInfo.IsConnected = false;
                wifiStateInfo.Ssid = null;
                wifiStateInfo.Bssid = null;
                _lastState!.IsConnected = false;
                _lastState.Ssid = null;

                Invoke(wifiStateInfo);
            }
        }

        // Reached only once the token is cancelled and the loop has ended.
        _cm.UnregisterNetworkCallback(callback);
    }

    /// <summary>
    /// Resume and Suspend do nothing, and the loop keeps running until the token is cancelled.
    /// </summary>
    public void Resume()
    { }

    public void Suspend()
    { }

    /// <summary>
    /// Handlers run on the main thread so they can touch bound UI properties. Each gets a copy of
    /// the state that triggered it, since the loop goes on changing info.
    /// </summary>
    private void Invoke(WifiStateInfo info)
    {
        // The with expression copies the record, so the queued handler does not see later changes.
        var state = info with { };
        MainThread.BeginInvokeOnMainThread(() => ConnectionInfoRecieved?.Invoke(state));
    }

    private string? TryGetSsid()
    {
        // Returns null for a missing or empty SSID and for the placeholder, whose check ignores
        // case and runs before unquoting.
        var ssid = _wifi?.ConnectionInfo?.SSID;
        if (string.IsNullOrEmpty(ssid))
        {
            return null;
        }

        if (ssid.Equals("<unknown ssid>", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        if (ssid.StartsWith("\"") && ssid.EndsWith("\""))
        {
            // The range drops the first and last characters, so a quoted Home becomes Home.
            ssid = ssid[1..(ssid.Length - 1)];
        }

        return ssid;
    }

    private string? TryGetBssid()
    {
        // May be null when there is no manager or no connection info.
        return _wifi?.ConnectionInfo?.BSSID;
    }
}
