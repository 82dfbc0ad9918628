/*
 * Builds test fixtures: a migrated SQLite file, and valid work points with defaults that a test
 * can override.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Mobile.Tests;

public static class TestData
{
    /// <summary>
    /// A fresh SQLite file in the temp folder with the app's migrations applied.
    /// </summary>
    public static string MigratedDatabase(string? path = null)
    {
        // A unique temp file name when no path is given; passing an existing path runs the startup
        // services over that file again.
        path ??= Path.Combine(Path.GetTempPath(), $"biometric-{Guid.NewGuid()}.db");
        // Only logging and the ADO database are registered, so the startup services that run are
        // the ones AddAdoDatabase adds.
        using var services = new ServiceCollection().AddLogging().AddAdoDatabase(path).BuildServiceProvider();
        // Runs them one after another, in registration order, blocking on each.
        foreach (var startup in services.GetServices<IStartupService>())
            startup.ExecuteAsync().GetAwaiter().GetResult();
        return path;
    }

    /// <summary>
    /// Arguments left out get fresh ids, the SSID Office, no BSSID, offline off and
    /// WithOutVerification. The remaining arguments are fixed values or fresh ids, and Value
    /// assumes Create succeeds.
    /// </summary>
    public static WorkPoint WorkPoint(Guid? networkId = null, Guid? terminalGroupId = null, string ssid = "Office",
        string? bssid = null, bool offline = false, UniqueDeviceMode mode = UniqueDeviceMode.WithOutVerification,
        Guid? defaultPmid = null) =>
        Biometric.Mobile.Core.Models.WorkPoint.Create(networkId ?? Guid.NewGuid(), "Network", Guid.NewGuid(), "Organization",
            terminalGroupId ?? Guid.NewGuid(), "Hall", ssid, bssid, offline, mode, Guid.NewGuid(), 7, "Ivanov", defaultPmid).Value;
}
