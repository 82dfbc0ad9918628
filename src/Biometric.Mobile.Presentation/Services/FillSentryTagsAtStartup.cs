/*
 * Startup step with priority 15, above FillDeviceDataAtStartup's 10, that reads the identity,
 * device and terminal group entries from preferences storage, including the three keys that step
 * writes.
 */
using Biometric.Mobile.Core.Abstractions.Services;
namespace Biometric.Mobile.Presentation.Services;

internal class FillSentryTagsAtStartup : IStartupService
{
    private readonly IPreferencesStorage _preferences;

    public int Priority => 15;

    public FillSentryTagsAtStartup(IPreferencesStorage preferences)
    {
        _preferences = preferences;
    }

    public async Task ExecuteAsync()
    {
        await _preferences.GetAsync("Pmid");
        await _preferences.GetAsync("DeviceInfo");
        await _preferences.GetAsync("DeviceName");
        await _preferences.GetAsync("OSVersion");
        await _preferences.GetAsync("CurrentTerminalGroupId");
    }
}
