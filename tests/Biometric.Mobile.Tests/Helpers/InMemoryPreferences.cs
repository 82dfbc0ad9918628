/*
 * Keeps preferences in one dictionary that tests read and set directly through Values. String and
 * bool values share keys, and each getter returns its own type only when the stored value has that
 * type, otherwise null or the given default.
 */
using Biometric.Mobile.Core.Abstractions.Services;

namespace Biometric.Mobile.Tests.Helpers;

public class InMemoryPreferences : IPreferencesStorage
{
    public Dictionary<string, object> Values { get; } = new();

    public Task SetAsync(string key, string value) { Values[key] = value; return Task.CompletedTask; }

    public Task<string?> GetAsync(string key) => Task.FromResult(Values.TryGetValue(key, out var v) ? v as string : null);

    public Task SetAsync(string key, bool value) { Values[key] = value; return Task.CompletedTask; }

    public Task<bool> GetAsync(string key, bool defaultValue) =>
        Task.FromResult(Values.TryGetValue(key, out var v) && v is bool b ? b : defaultValue);
}
