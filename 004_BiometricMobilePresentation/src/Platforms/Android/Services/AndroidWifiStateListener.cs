using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Biometric.Mobile.ApplicationLayer.Common;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;

namespace Biometric.Mobile.Presentation.Platforms.Android.Services;

/// <summary>
/// Network callback that records the latest Wi-Fi state in LastState and wakes the listener loop
/// through the coalescing event.
/// </summary>
public sealed class WifiCallback : ConnectivityManager.NetworkCallback
{
    private readonly CoalescingAsyncAutoResetEvent _eventAwaiter = new();
    private readonly ConnectivityManager _cm;

    public CoalescingAsyncAutoResetEvent EventAwaiter => _eventAwaiter;
    public bool LastState { get; private set; }

    public WifiCallback(ConnectivityManager cm) => _cm = cm;

    public override void OnAvailable(Network network)
    {
        if (_cm.GetNetworkCapabilities(network)
               ?.HasTransport(TransportType.Wifi) == true)
        {
            // The event is set before LastState changes, so a waiter that wakes straight away may
            // still read the previous value.
            _eventAwaiter.Set();
            LastState = true;
        }
    }

    public override void OnLost(Network network)
    {
        // Lost is not filtered by transport, so any lost network marks the state as disconnected.
        _eventAwaiter.Set();
        LastState = false;
    }

    public override void OnCapabilitiesChanged(
        Network network, NetworkCapabilities caps)
    {
        if (caps.HasTransport(TransportType.Wifi))
        {
            _eventAwaiter.Set();
            LastState = true;
        }
    }
}

public class AndroidWifiStateListener : IWifiStateListener, IBackgroundService
{
    public Action<WifiStateInfo> ConnectionInfoRecieved { get; set; } = info => { };

    private ConnectivityManager? _cm;
    private WifiManager? _wifi;
    private WifiStateInfo? _lastState;

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;

    /// <summary>
    /// Sends the initial state once, then sends a new state on each callback signal until the token
    /// is cancelled.
    /// </summary>
    public async Task ExecuteAsync(CancellationToken token)
    {
        var st = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
        if (st != PermissionStatus.Granted)
        {
            // The result of the request is ignored, so monitoring starts anyway. Without the
            // permission the SSID reads come back null.
            await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }

        _cm = (ConnectivityManager?)global::Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
        _wifi = (WifiManager?)global::Android.App.Application.Context.GetSystemService(Context.WifiService);

        var req = new NetworkRequest.Builder()
                     .AddTransportType(TransportType.Wifi)
                     .Build();

        var callback = new WifiCallback(_cm);
        _cm.RegisterNetworkCallback(req, callback);

        var wifiStateInfo = new WifiStateInfo();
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

        // Kept as a separate copy because wifiStateInfo is reused and changed on every loop pass.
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
                // WaitAsync is not given the token, so cancellation is only seen after the next
                // network event.
                await callback.EventAwaiter.WaitAsync();

                wifiStateInfo.IsConnected = callback.LastState;
                wifiStateInfo.Ssid = TryGetSsid();
                wifiStateInfo.Bssid = TryGetBssid();

                // BSSID is left out of the comparison, so a change of access point on the same
                // SSID is not reported.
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
                // On any failure, subscribers are told the device is disconnected. _lastState is
                // not updated here.
                wifiStateInfo.IsConnected = false;
                wifiStateInfo.Ssid = null;
                wifiStateInfo.Bssid = null;

                Invoke(wifiStateInfo);
            }
        }
    }

    public void Resume()
    { }

    public void Suspend()
    { }

    /// <summary>
    /// Handlers run on the main thread so they can touch bound UI properties. The same info
    /// instance is passed each time.
    /// </summary>
    private void Invoke(WifiStateInfo info)
        => MainThread.BeginInvokeOnMainThread(() => ConnectionInfoRecieved?.Invoke(info));

    private string? TryGetSsid()
    {
        var ssid = _wifi?.ConnectionInfo?.SSID;
        if (string.IsNullOrEmpty(ssid))
        {
            return null;
        }

        // The hidden-SSID placeholder is mapped to null, matched case-insensitively here.
        if (ssid.Equals("<unknown ssid>", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        if (ssid.StartsWith("\"") && ssid.EndsWith("\""))
        {
            ssid = ssid[1..(ssid.Length - 1)];
        }

        return ssid;
    }

    private string? TryGetBssid()
    {
        return _wifi?.ConnectionInfo?.BSSID;
    }
}
