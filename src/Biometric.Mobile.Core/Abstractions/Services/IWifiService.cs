/*
 * Reads the current Wi-Fi state, failing with a WifiSsidReceivingResult; a listener pushes Wi-Fi
 * state changes through a callback.
 */
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Abstractions.Services;

public interface IWifiService
{
    Task<Result<WifiStateInfo, WifiSsidReceivingResult>> GetCurrentWifiSsidAsync();
}

public interface IWifiStateListener
{
    Action<WifiStateInfo> ConnectionInfoRecieved { get; set; }
}
