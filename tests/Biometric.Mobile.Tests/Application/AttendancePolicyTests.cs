using Biometric.Mobile.ApplicationLayer;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Infrastructure;
using Biometric.Mobile.Tests.Helpers;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Biometric.Mobile.Tests.Application;

public class AttendancePolicyTests : IDisposable
{
    private readonly string _path = TestData.MigratedDatabase();
    private readonly InMemoryPreferences _preferences = new();
    private readonly ServiceProvider _services;
    private readonly IAttendancePolicy _policy;

    public AttendancePolicyTests()
    {
        _services = new ServiceCollection().AddLogging().AddApplication().AddAdoDatabase(_path)
            .AddSingleton<IPreferencesStorage>(_preferences).BuildServiceProvider();
        _policy = _services.GetRequiredService<IAttendancePolicy>();
    }

    public void Dispose()
    {
        _services.Dispose();
        SqliteConnection.ClearAllPools();
        File.Delete(_path);
    }

    private async Task<WorkPoint> SelectAsync(WorkPoint workPoint)
    {
        await _services.GetRequiredService<IWorkPointRepository>().SaveAsync(workPoint);
        _preferences.Values["CurrentTerminalGroupId"] = workPoint.TerminalGroupId.ToString();
        return workPoint;
    }

    [Fact]
    public async Task Every_rule_fails_without_a_current_work_point()
    {
        Assert.True((await _policy.IsOfflineAllowed()).IsFailure);

        _preferences.Values["CurrentTerminalGroupId"] = Guid.NewGuid().ToString();
        Assert.True((await _policy.IsThisDeviceAllowed(Guid.NewGuid())).IsFailure);
    }

    [Fact]
    public async Task Device_rule_follows_the_device_mode()
    {
        var pmid = Guid.NewGuid();
        await SelectAsync(TestData.WorkPoint(mode: UniqueDeviceMode.WithOutVerification));
        Assert.True((await _policy.IsThisDeviceAllowed(pmid)).Value);

        await SelectAsync(TestData.WorkPoint(mode: UniqueDeviceMode.OnlyOne, defaultPmid: pmid));
        Assert.True((await _policy.IsThisDeviceAllowed(pmid)).Value);
        Assert.False((await _policy.IsThisDeviceAllowed(Guid.NewGuid())).Value);

        await SelectAsync(TestData.WorkPoint(mode: UniqueDeviceMode.OnlyView, defaultPmid: pmid));
        Assert.False((await _policy.IsThisDeviceAllowed(pmid)).Value);
    }

    [Fact]
    public async Task Wifi_rule_needs_the_ssid_and_a_named_bssid()
    {
        await SelectAsync(TestData.WorkPoint(ssid: "Hall"));
        Assert.True((await _policy.IsWifiAllowed(new WifiStateInfo { IsConnected = true, Ssid = "Hall", Bssid = "any" })).Value);
        Assert.False((await _policy.IsWifiAllowed(new WifiStateInfo { IsConnected = true, Ssid = "Cafe" })).Value);
        Assert.False((await _policy.IsWifiAllowed(new WifiStateInfo { IsConnected = false, Ssid = "Hall" })).Value);

        await SelectAsync(TestData.WorkPoint(ssid: "Hall", bssid: "AA:BB:CC"));
        Assert.True((await _policy.IsWifiAllowed(new WifiStateInfo { IsConnected = true, Ssid = "Hall", Bssid = "aa:bb:cc" })).Value);
        Assert.False((await _policy.IsWifiAllowed(new WifiStateInfo { IsConnected = true, Ssid = "Hall", Bssid = "DD:EE:FF" })).Value);
    }

    [Fact]
    public async Task Offline_and_terminal_rules_follow_the_current_work_point()
    {
        var workPoint = await SelectAsync(TestData.WorkPoint(offline: true));

        Assert.True((await _policy.IsOfflineAllowed()).Value);
        Assert.True((await _policy.IsRequiredTerminalConnected(new ConnectionInfo { TerminalGroupId = workPoint.TerminalGroupId })).Value);
        Assert.False((await _policy.IsRequiredTerminalConnected(new ConnectionInfo { TerminalGroupId = Guid.NewGuid() })).Value);
    }
}
