/*
 * Preference key names; this one names the access token update date.
 */
namespace Biometric.Mobile.Core.Constants;

public static class PreferenceKeys
{
    public const string AccessTokenUpdateDate = "AccessTokenUpdateDate";
}
