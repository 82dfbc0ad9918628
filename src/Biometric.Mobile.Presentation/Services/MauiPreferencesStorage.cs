/*
 * Adapts MAUI's Preferences key-value store to the async IPreferencesStorage interface; every call
 * finishes synchronously and returns an already completed task.
 */
using Biometric.Mobile.Core.Abstractions.Services;
namespace Biometric.Mobile.Presentation.Services;

using System.Threading.Tasks;
using Microsoft.Maui.Storage;

internal class MauiPreferencesStorage : IPreferencesStorage
{
    public Task SetAsync(string key, string value)
    {
        Preferences.Set(key, value);
        return Task.CompletedTask;
    }

    public Task<string> GetAsync(string key)
    {
        // A missing key yields null here, while the bool overload below returns the caller's
        // default instead.
        var value = Preferences.Get(key, null);
        return Task.FromResult(value);
    }
    
    public Task SetAsync(string key, bool value)
    {
        Preferences.Set(key, value);
        return Task.CompletedTask;
    }

    public Task<bool> GetAsync(string key, bool defaultValue)
    {
        var value = Preferences.Get(key, defaultValue);
        return Task.FromResult(value);
    }

}
