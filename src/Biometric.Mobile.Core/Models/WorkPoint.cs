/*
 * Models one terminal group as the employee sees it: its network and organization, the Wi-Fi it
 * requires, whether offline shifts are allowed, the device rule, and the employee's ids there.
 * Create is the only way to build one and checks just the four Guid ids. AttendancePolicy reads
 * the Wi-Fi, offline, device and terminal group fields.
 */
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Models;

/// <summary>
/// A terminal group of an organization in a network, with the employee's data there and the rules
/// for opening shifts.
/// </summary>
public class WorkPoint
{
    public Guid NetworkId { get; private set; }
    public string NetworkName { get; private set; } = string.Empty;
    public Guid OrganizationId { get; private set; }
    public string OrganizationName { get; private set; } = string.Empty;
    public Guid TerminalGroupId { get; private set; }
    public string TerminalGroupName { get; private set; } = string.Empty;
    public string? AllowedWifiSsid { get; private set; }
    /// <summary>
    /// Null or empty lets AttendancePolicy accept any access point on the allowed SSID.
    /// </summary>
    public string? AllowedWifiBssid { get; private set; }
    public bool IsOfflineAllowed { get; private set; }
    public UniqueDeviceMode DeviceMode { get; private set; }
    public Guid EmployeeId { get; private set; }
    public int BiometricEmployeeId { get; private set; }
    public string EmployeeName { get; private set; } = string.Empty;
    /// <summary>
    /// In OnlyOne mode with this null, no pmid matches, so the device is refused.
    /// </summary>
    public Guid? DefaultPmid { get; private set; }

    private WorkPoint()
    {
    }

    public static Result<WorkPoint> Create(Guid networkId, string networkName, Guid organizationId,
        string organizationName, Guid terminalGroupId, string terminalGroupName, string? allowedWifiSsid,
        string? allowedWifiBssid, bool isOfflineAllowed, UniqueDeviceMode deviceMode, Guid employeeId,
        int biometricEmployeeId, string employeeName, Guid? defaultPmid)
    {
        // Names, Wi-Fi values and the Pmid are taken as given; an empty id fails with a message
        // naming the terminal group.
        if (networkId == Guid.Empty || organizationId == Guid.Empty || terminalGroupId == Guid.Empty || employeeId == Guid.Empty)
            return Result.Failure<WorkPoint>($"Work point {terminalGroupName} has an empty id");

        return new WorkPoint
        {
            NetworkId = networkId,
            NetworkName = networkName,
            OrganizationId = organizationId,
            OrganizationName = organizationName,
            TerminalGroupId = terminalGroupId,
            TerminalGroupName = terminalGroupName,
            AllowedWifiSsid = allowedWifiSsid,
            AllowedWifiBssid = allowedWifiBssid,
            IsOfflineAllowed = isOfflineAllowed,
            DeviceMode = deviceMode,
            EmployeeId = employeeId,
            BiometricEmployeeId = biometricEmployeeId,
            EmployeeName = employeeName,
            DefaultPmid = defaultPmid
        };
    }

    public override string ToString() => $"{NetworkName} / {OrganizationName} / {TerminalGroupName} ({TerminalGroupId})";
}

/// <summary>
/// AttendancePolicy allows any device under WithOutVerification, only DefaultPmid under OnlyOne,
/// and no device under OnlyView.
/// </summary>
public enum UniqueDeviceMode
{
    OnlyOne,
    OnlyView,
    WithOutVerification
}
