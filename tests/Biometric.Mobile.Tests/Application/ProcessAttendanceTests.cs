/*
 * Drives the process-attendance use case end to end over the test database. Wi-Fi state comes from
 * a settable fake, and terminal connections are injected through the connection listener. One test
 * walks the refusals in turn: device mode, Wi-Fi connection, allowed SSID, then a missing terminal
 * without offline permission. It checks that none of them saves a shift. Other tests cover the
 * offline path, where a first call opens a shift and a second closes it with no terminal, and a
 * terminal refusal, which fails the call but leaves the saved shift unsent.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Main.TerminalDiscover;
using Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Tests.Helpers;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Biometric.Mobile.Tests.Application;

public class ProcessAttendanceTests : DatabaseTest
{
    private readonly Wifi _wifi;

    /// <summary>
    /// Registered after the app's services, so this fake is the IWifiService that gets resolved,
    /// since the last registration wins for single resolution.
    /// </summary>
    public ProcessAttendanceTests() : base(services => services.AddSingleton<IWifiService, Wifi>())
    {
        // As a singleton, this cast instance is the one the use case sees, so setting State
        // changes what the use case reads.
        _wifi = (Wifi)Get<IWifiService>();
        // Starts terminal discovery so a connection later reported to the listener becomes
        // available to the use case.
        Get<AutoTerminalGroupDiscover>().Initialize(default);
        // A random device pmid; the first test sets a different default pmid, so the OnlyOne rule
        // refuses this device.
        Preferences.Values["Pmid"] = Guid.NewGuid().ToString();
    }

    /// <summary>
    /// Resolves the use case on every call and runs it with an empty request.
    /// </summary>
    private Task<Result<ProcessAttendanceResponse>> ProcessAsync() =>
        Get<IUseCase<ProcessAttendanceRequest, ProcessAttendanceResponse>>().ExecuteAsync(new ProcessAttendanceRequest());

    /// <summary>
    /// The newest stored shift for the point's terminal group, or null if none was saved.
    /// </summary>
    private Task<Attendance?> LastAsync(WorkPoint workPoint) =>
        Get<IAttendanceRepository>().GetLastAttendanceAsync(workPoint.TerminalGroupId);

    [Fact]
    public async Task Device_wifi_and_missing_terminal_refuse_before_anything_is_saved()
    {
        var workPoint = await SelectAsync(TestData.WorkPoint(ssid: "Hall", mode: UniqueDeviceMode.OnlyOne, defaultPmid: Guid.NewGuid()));
        // Refused first on the device rule, before Wi-Fi is looked at.
        Assert.Equal("Открывать смены с этого устройства запрещено", (await ProcessAsync()).Error);

        workPoint = await SelectAsync(TestData.WorkPoint(ssid: "Hall"));
        // The fake starts disconnected, so the Wi-Fi read fails with the no-connection status and
        // that message is returned.
        Assert.Equal("Нет подключения к Wi-Fi", (await ProcessAsync()).Error);

        _wifi.State = new WifiStateInfo { IsConnected = true, Ssid = "Cafe" };
        // StartsWith, because the message continues with the current network after naming the
        // allowed one.
        Assert.StartsWith("Вы не подключены к разрешённой сети. Разрешенная: Hall, Текущая:", (await ProcessAsync()).Error);

        _wifi.State = new WifiStateInfo { IsConnected = true, Ssid = "Hall" };
        // Wi-Fi now passes, but no connection was heard and offline is off, so the call fails at
        // the terminal lookup.
        Assert.StartsWith("Информация о подключении к Get ID не найдена, оффлайн режим запрещен", (await ProcessAsync()).Error);
        // No refusal saved a shift.
        Assert.Null(await LastAsync(workPoint));
    }

    [Fact]
    public async Task Offline_allowed_saves_the_shift_unsent_without_a_terminal()
    {
        var workPoint = await SelectAsync(TestData.WorkPoint(ssid: "Hall", offline: true));
        _wifi.State = new WifiStateInfo { IsConnected = true, Ssid = "Hall" };

        // With offline allowed, a missing terminal is not an error.
        Assert.True((await ProcessAsync()).IsSuccess);
        var opened = (await LastAsync(workPoint))!;
        // The first call opens a shift that stays open and marked unsent.
        Assert.Equal((null, false), (opened.ClosedAt, opened.IsSentToTerminal));

        Assert.True((await ProcessAsync()).IsSuccess);
        // A second call closes that same last shift rather than opening another one.
        Assert.NotNull((await LastAsync(workPoint))!.ClosedAt);
    }

    [Fact]
    public async Task A_terminal_rejection_fails_and_leaves_the_shift_unsent()
    {
        var workPoint = await SelectAsync(TestData.WorkPoint(ssid: "Hall"));
        _wifi.State = new WifiStateInfo { IsConnected = true, Ssid = "Hall" };
        // The host is built for a different group id, while the heard connection claims the work
        // point's group, so the host rejects the upload.
        using var otherTerminal = new TerminalHost(Guid.NewGuid());
        Get<IConnectionListener>().ConnectionInfoRecieved(
            new ConnectionInfo { TerminalGroupId = workPoint.TerminalGroupId, Address = "127.0.0.1", Port = otherTerminal.Port });

        // The terminal's reason follows a fixed prefix, hence StartsWith.
        Assert.StartsWith("Get ID отклонил операцию: Attendance belongs to another terminal group", (await ProcessAsync()).Error);
        // The shift was saved before the upload and stays unsent after the rejection.
        Assert.False((await LastAsync(workPoint))!.IsSentToTerminal);
    }

    private class Wifi : IWifiService
    {
        public WifiStateInfo State { get; set; } = new();

        /// <summary>
        /// A disconnected state becomes a failure with NoWifiConnection; a connected state is
        /// returned as is.
        /// </summary>
        public Task<Result<WifiStateInfo, WifiSsidReceivingResult>> GetCurrentWifiSsidAsync() => Task.FromResult(State.IsConnected
            ? Result.Success<WifiStateInfo, WifiSsidReceivingResult>(State)
            : Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(new WifiSsidReceivingResult(WifiSsidReceivingStatus.NoWifiConnection)));
    }
}
