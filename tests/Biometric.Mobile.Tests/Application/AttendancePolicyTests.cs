/*
 * Checks the attendance policy rules against the current work point, which a test picks through
 * SelectAsync: it stores the point and writes the point's terminal group id into the in-memory
 * preferences. Each rule returns a result. The tests assert its Value, or expect a failure when no
 * current work point can be found. Policy is resolved again from the service provider on every
 * use.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Tests.Helpers;
using Xunit;

namespace Biometric.Mobile.Tests.Application;

public class AttendancePolicyTests : DatabaseTest
{
    private IAttendancePolicy Policy => Get<IAttendancePolicy>();

    [Fact]
    public async Task Every_rule_fails_without_a_current_work_point()
    {
        // With nothing selected, the preferences hold no current terminal group id, so the offline
        // rule is expected to fail rather than return false.
        Assert.True((await Policy.IsOfflineAllowed()).IsFailure);

        // A group id that matches no stored work point still leaves the device rule failing, so
        // the rule needs the stored point and not only the preference key.
        Preferences.Values["CurrentTerminalGroupId"] = Guid.NewGuid().ToString();
        Assert.True((await Policy.IsThisDeviceAllowed(Guid.NewGuid())).IsFailure);
    }

    [Fact]
    public async Task Device_rule_follows_the_device_mode()
    {
        var pmid = Guid.NewGuid();
        // WithOutVerification lets any device through, here a random pmid.
        await SelectAsync(TestData.WorkPoint(mode: UniqueDeviceMode.WithOutVerification));
        Assert.True((await Policy.IsThisDeviceAllowed(pmid)).Value);

        // OnlyOne allows only the device whose pmid equals the point's default pmid; any other
        // pmid gets false.
        await SelectAsync(TestData.WorkPoint(mode: UniqueDeviceMode.OnlyOne, defaultPmid: pmid));
        Assert.True((await Policy.IsThisDeviceAllowed(pmid)).Value);
        Assert.False((await Policy.IsThisDeviceAllowed(Guid.NewGuid())).Value);

        await SelectAsync(TestData.WorkPoint(mode: UniqueDeviceMode.OnlyView, defaultPmid: pmid));
        // OnlyView refuses even the default pmid.
        Assert.False((await Policy.IsThisDeviceAllowed(pmid)).Value);
    }

    [Fact]
    public async Task Wifi_rule_needs_the_ssid_and_a_named_bssid()
    {
        // Only an SSID is set, so any BSSID passes.
        await SelectAsync(TestData.WorkPoint(ssid: "Hall"));
        Assert.True((await Policy.IsWifiAllowed(new WifiStateInfo { IsConnected = true, Ssid = "Hall", Bssid = "any" })).Value);
        // A different SSID is refused even while connected.
        Assert.False((await Policy.IsWifiAllowed(new WifiStateInfo { IsConnected = true, Ssid = "Cafe" })).Value);
        // A matching SSID is refused when the state reports no connection.
        Assert.False((await Policy.IsWifiAllowed(new WifiStateInfo { IsConnected = false, Ssid = "Hall" })).Value);

        // With a BSSID set, the test expects a comparison that ignores letter case: AA:BB:CC
        // matches aa:bb:cc but not DD:EE:FF.
        await SelectAsync(TestData.WorkPoint(ssid: "Hall", bssid: "AA:BB:CC"));
        Assert.True((await Policy.IsWifiAllowed(new WifiStateInfo { IsConnected = true, Ssid = "Hall", Bssid = "aa:bb:cc" })).Value);
        Assert.False((await Policy.IsWifiAllowed(new WifiStateInfo { IsConnected = true, Ssid = "Hall", Bssid = "DD:EE:FF" })).Value);
    }

    [Fact]
    public async Task Offline_and_terminal_rules_follow_the_current_work_point()
    {
        // The point allows offline work, and SelectAsync returns it so its terminal group id can
        // be reused below.
        var workPoint = await SelectAsync(TestData.WorkPoint(offline: true));

        Assert.True((await Policy.IsOfflineAllowed()).Value);
        // The terminal rule compares the heard connection's terminal group id with the current
        // point's; a random id gives false.
        Assert.True((await Policy.IsRequiredTerminalConnected(new ConnectionInfo { TerminalGroupId = workPoint.TerminalGroupId })).Value);
        Assert.False((await Policy.IsRequiredTerminalConnected(new ConnectionInfo { TerminalGroupId = Guid.NewGuid() })).Value);
    }
}
