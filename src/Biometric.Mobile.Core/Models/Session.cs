/*
 * Plain mutable holders: the access and refresh token pair, the device details with its Pmid, and
 * the phone and password that TokenManager uses to log in again.
 */
using Biometric.Mobile.Core.ValueObjects;

namespace Biometric.Mobile.Core.Models;

public class AccessToken
{
    public string? Access { get; set; }
    public string? Refresh { get; set; }
}

public class MobileData
{
    public Guid Pmid { get; set; }
    public string? DeviceInfo { get; set; }
    public string? DeviceName { get; set; }
    public string? MobileAppVersion { get; set; }
    public string? OSVersion { get; set; }
}

public class LoginData
{
    public Phone Phone { get; set; } = null!;
    public string Password { get; set; } = string.Empty;
}
