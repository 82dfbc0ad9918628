/*
 * Async key-value preferences; string reads may yield null, and bool reads take a fallback.
 */
namespace Biometric.Mobile.Core.Abstractions.Services;

public interface IPreferencesStorage
{
    Task SetAsync(string key, string value);

    Task<string?> GetAsync(string key);

    Task SetAsync(string key, bool value);

    Task<bool> GetAsync(string key, bool defaultValue);
}
