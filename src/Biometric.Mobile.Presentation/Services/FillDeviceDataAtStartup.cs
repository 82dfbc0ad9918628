/*
 * Startup step that reads device and app details from MAUI's DeviceInfo and AppInfo and stores
 * them as strings in preferences storage, under keys that FillSentryTagsAtStartup later reads
 * back.
 */
using Biometric.Mobile.Core.Abstractions.Services;

namespace Biometric.Mobile.Presentation.Services;

internal class FillDeviceDataAtStartup : IStartupService
{
    private readonly IPreferencesStorage _preferences;

    public int Priority => 10;

    public FillDeviceDataAtStartup(IPreferencesStorage preferences)
    {
        _preferences = preferences;
    }

    public async Task ExecuteAsync()
    {
        var deviceName = DeviceInfo.Name;
        var deviceModel = DeviceInfo.Model;
        var deviceManufacturer = DeviceInfo.Manufacturer;
        var osVersion = DeviceInfo.VersionString;
        var version = AppInfo.Current.VersionString;
        var build = AppInfo.Current.BuildString;

        // Some values are combined before storage: manufacturer and model are joined by one space,
        // and version "1.2" with build "34" is stored as "1.2 (34)".
        await _preferences.SetAsync("DeviceInfo", $"{deviceManufacturer} {deviceModel}");
        await _preferences.SetAsync("DeviceName", deviceName);
        await _preferences.SetAsync("OSVersion", osVersion);
        await _preferences.SetAsync("MobileAppVersion", $"{version} ({build})");
    }
}
