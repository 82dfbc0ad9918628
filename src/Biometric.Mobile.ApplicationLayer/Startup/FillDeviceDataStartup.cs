using System;
using System.Threading.Tasks;
using Biometric.Mobile.Core.Abstractions.Services;

namespace Biometric.Mobile.ApplicationLayer.Startup;

/// <summary>
/// Сервис заполняет хранилище системными свойствами, такими как ИДИ, 
/// до того как какой либо другой сервис обратится к хранилищу
/// </summary>
internal class FillDeviceDataStartup : IStartupService
{
    private readonly IPreferencesStorage _preferences;

    public int Priority => 10;

    public FillDeviceDataStartup(IPreferencesStorage preferences)
    {
        _preferences = preferences;
    }

    public async Task ExecuteAsync()
    {
        // A new Pmid is generated only when the stored value is absent or not a valid GUID, so an
        // existing one is kept across launches.
        var pmidExists = Guid.TryParse(await _preferences.GetAsync("Pmid"), out _);

        if (!pmidExists)
        {
            var pmid = Guid.NewGuid();
            await _preferences.SetAsync("Pmid", pmid.ToString());
        }
    }
}
