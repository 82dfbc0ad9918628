using Biometric.Mobile.Core.Models;

namespace Biometric.Mobile.Tests;

public static class TestData
{
    public static WorkPoint WorkPoint(Guid? networkId = null, Guid? terminalGroupId = null, string ssid = "Office",
        string? bssid = null, bool offline = false, UniqueDeviceMode mode = UniqueDeviceMode.WithOutVerification,
        Guid? defaultPmid = null) =>
        Biometric.Mobile.Core.Models.WorkPoint.Create(networkId ?? Guid.NewGuid(), "Network", Guid.NewGuid(), "Organization",
            terminalGroupId ?? Guid.NewGuid(), "Hall", ssid, bssid, offline, mode, Guid.NewGuid(), 7, "Ivanov", defaultPmid).Value;
}
