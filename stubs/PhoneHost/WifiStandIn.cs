// Stand-in for the phone (host part only): the Wi-Fi the app sees, switched by the `wifi` command.
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;

namespace PhoneHost;

/// <summary>Starts disconnected; `wifi SSID [BSSID]` connects and `wifi off` disconnects, each raising ConnectionInfoRecieved.</summary>
public sealed class WifiStandIn : IWifiService, IWifiStateListener
{
    public WifiStateInfo State { get; private set; } = new() { IsConnected = false };
    public Action<WifiStateInfo> ConnectionInfoRecieved { get; set; } = _ => { };

    public Task<Result<WifiStateInfo, WifiSsidReceivingResult>> GetCurrentWifiSsidAsync() => Task.FromResult(State.IsConnected
        ? Result.Success<WifiStateInfo, WifiSsidReceivingResult>(State with { })
        : Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(new WifiSsidReceivingResult(WifiSsidReceivingStatus.NoWifiConnection)));

    public void Connect(string ssid, string? bssid) => Raise(new WifiStateInfo { IsConnected = true, Ssid = ssid, Bssid = bssid });
    public void Disconnect() => Raise(new WifiStateInfo { IsConnected = false });

    /// <summary>As the Android listener does, the event is raised on the main thread.</summary>
    void Raise(WifiStateInfo state)
    {
        State = state;
        HeadlessPlatform.Out.WriteLine(state.IsConnected ? $"[wifi] connected to {state.Ssid} {state.Bssid}".TrimEnd() : "[wifi] disconnected");
        UiThread.Instance.Dispatch(() => ConnectionInfoRecieved?.Invoke(state with { }));
    }
}
