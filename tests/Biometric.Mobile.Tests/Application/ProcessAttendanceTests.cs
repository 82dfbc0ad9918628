using Biometric.Mobile.ApplicationLayer;
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Main.TerminalDiscover;
using Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Infrastructure;
using Biometric.Mobile.Tests.Helpers;
using CSharpFunctionalExtensions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Biometric.Mobile.Tests.Application;

public class ProcessAttendanceTests : IDisposable
{
    private readonly string _path = TestData.MigratedDatabase();
    private readonly InMemoryPreferences _preferences = new();
    private readonly Wifi _wifi = new();
    private readonly ServiceProvider _services;
    private readonly Guid _pmid = Guid.NewGuid();

    public ProcessAttendanceTests()
    {
        _services = new ServiceCollection().AddLogging().AddApplication().AddInfrastructure().AddAdoDatabase(_path)
            .AddSingleton<IPreferencesStorage>(_preferences).AddSingleton<IWifiService>(_wifi)
            .BuildServiceProvider();
        _services.GetRequiredService<AutoTerminalGroupDiscover>().Initialize(default);
        _preferences.Values["Pmid"] = _pmid.ToString();
    }

    public void Dispose()
    {
        _services.DisposeAsync().AsTask().GetAwaiter().GetResult();
        SqliteConnection.ClearAllPools();
        File.Delete(_path);
    }

    private async Task<WorkPoint> SelectAsync(WorkPoint workPoint)
    {
        await _services.GetRequiredService<IWorkPointRepository>().SaveAsync(workPoint);
        await _services.GetRequiredService<IEmployeeDataRepository>().SaveRoleAsync(Role.Create(Guid.NewGuid(), "Main", true, workPoint.NetworkId).Value);
        _preferences.Values["CurrentTerminalGroupId"] = workPoint.TerminalGroupId.ToString();
        return workPoint;
    }

    private Task<Result<ProcessAttendanceResponse>> ProcessAsync() =>
        _services.GetRequiredService<IUseCase<ProcessAttendanceRequest, ProcessAttendanceResponse>>().ExecuteAsync(new ProcessAttendanceRequest());

    private Task<Attendance?> LastAsync(WorkPoint workPoint) =>
        _services.GetRequiredService<IAttendanceRepository>().GetLastAttendanceAsync(workPoint.TerminalGroupId);

    [Fact]
    public async Task Device_wifi_and_missing_terminal_refuse_before_anything_is_saved()
    {
        var workPoint = await SelectAsync(TestData.WorkPoint(ssid: "Hall", mode: UniqueDeviceMode.OnlyOne, defaultPmid: Guid.NewGuid()));
        Assert.Equal("Открывать смены с этого устройства запрещено", (await ProcessAsync()).Error);

        workPoint = await SelectAsync(TestData.WorkPoint(ssid: "Hall"));
        Assert.Equal("Нет подключения к Wi-Fi", (await ProcessAsync()).Error);

        _wifi.State = new WifiStateInfo { IsConnected = true, Ssid = "Cafe" };
        Assert.StartsWith("Вы не подключены к разрешённой сети. Разрешенная: Hall, Текущая:", (await ProcessAsync()).Error);

        _wifi.State = new WifiStateInfo { IsConnected = true, Ssid = "Hall" };
        Assert.StartsWith("Информация о подключении к Get ID не найдена, оффлайн режим запрещен", (await ProcessAsync()).Error);
        Assert.Null(await LastAsync(workPoint));
    }

    [Fact]
    public async Task Offline_allowed_saves_the_shift_unsent_without_a_terminal()
    {
        var workPoint = await SelectAsync(TestData.WorkPoint(ssid: "Hall", offline: true));
        _wifi.State = new WifiStateInfo { IsConnected = true, Ssid = "Hall" };

        Assert.True((await ProcessAsync()).IsSuccess);
        var opened = (await LastAsync(workPoint))!;
        Assert.Equal((null, false), (opened.ClosedAt, opened.IsSentToTerminal));

        Assert.True((await ProcessAsync()).IsSuccess);
        Assert.NotNull((await LastAsync(workPoint))!.ClosedAt);
    }

    [Fact]
    public async Task A_terminal_rejection_fails_and_leaves_the_shift_unsent()
    {
        var workPoint = await SelectAsync(TestData.WorkPoint(ssid: "Hall"));
        _wifi.State = new WifiStateInfo { IsConnected = true, Ssid = "Hall" };
        using var otherTerminal = new TerminalHost(Guid.NewGuid());
        _services.GetRequiredService<IConnectionListener>().ConnectionInfoRecieved(
            new ConnectionInfo { TerminalGroupId = workPoint.TerminalGroupId, Address = "127.0.0.1", Port = otherTerminal.Port });

        Assert.StartsWith("Get ID отклонил операцию: Attendance belongs to another terminal group", (await ProcessAsync()).Error);
        Assert.False((await LastAsync(workPoint))!.IsSentToTerminal);
    }

    private class Wifi : IWifiService
    {
        public WifiStateInfo State { get; set; } = new();

        public Task<Result<WifiStateInfo, WifiSsidReceivingResult>> GetCurrentWifiSsidAsync() => Task.FromResult(State.IsConnected
            ? Result.Success<WifiStateInfo, WifiSsidReceivingResult>(State)
            : Result.Failure<WifiStateInfo, WifiSsidReceivingResult>(new WifiSsidReceivingResult(WifiSsidReceivingStatus.NoWifiConnection)));
    }
}
