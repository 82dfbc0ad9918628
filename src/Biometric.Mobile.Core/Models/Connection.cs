/*
 * Network models: a terminal's announced HTTP endpoint, the phone's Wi-Fi state, and the reason
 * Wi-Fi could not be read, which maps to a Russian user message.
 */
namespace Biometric.Mobile.Core.Models;

/// <summary>
/// A terminal's UDP heartbeat: its terminal group and where its HTTP API listens.
/// </summary>
public record ConnectionInfo
{
    public Guid TerminalGroupId { get; init; }
    public string Address { get; init; } = string.Empty;
    public int Port { get; init; }
}

public record WifiStateInfo
{
    /// <summary>
    /// AttendancePolicy requires this to be true and Ssid to equal the work point's SSID exactly.
    /// </summary>
    public bool IsConnected { get; set; }
    public string? Ssid { get; set; }
    public string? Bssid { get; set; }
}

public enum WifiSsidReceivingStatus
{
    PermissionDenied,
    LocationServicesDisabled,
    NoWifiConnection,
    UnableToAccessNetwork,
    DisabledByOs,
    Unknown
}

/// <summary>
/// Why the current Wi-Fi could not be read.
/// </summary>
public class WifiSsidReceivingResult
{
    public WifiSsidReceivingStatus Status { get; }
    public Exception? Exception { get; }

    public WifiSsidReceivingResult(WifiSsidReceivingStatus status, Exception? exception = null)
    {
        Status = status;
        Exception = exception;
    }

    /// <summary>
    /// Unknown, and any undefined value, falls to the last arm; with no Exception, the text ends
    /// after the colon.
    /// </summary>
    public string ToMessage() => Status switch
    {
        WifiSsidReceivingStatus.PermissionDenied => "Нет разрешения на доступ к местоположению",
        WifiSsidReceivingStatus.LocationServicesDisabled => "Включите службы геолокации",
        WifiSsidReceivingStatus.NoWifiConnection => "Нет подключения к Wi-Fi",
        WifiSsidReceivingStatus.UnableToAccessNetwork => "Не удалось получить имя сети Wi-Fi",
        WifiSsidReceivingStatus.DisabledByOs => "Система скрывает имя сети Wi-Fi",
        _ => "Не удалось получить Wi-Fi: " + Exception?.Message
    };

    /// <summary>
    /// Returns the same text as ToMessage, so logging or interpolation shows the user message.
    /// </summary>
    public override string ToString() => ToMessage();
}
