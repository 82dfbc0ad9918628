/*
 * Tests the access-token provider that AddApplication registers, over an in-memory preferences
 * store that the tests write into directly. A saved token comes back with its save time even after
 * the culture changes. Mobile data needs a Pmid that parses as a Guid. Login data reports a
 * missing phone before a missing password. The network id fails when no value is stored but
 * succeeds on an empty string.
 */
using System.Globalization;
using Biometric.Mobile.ApplicationLayer;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Tests.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Biometric.Mobile.Tests.Application;

public class AccesTokenProviderTests
{
    private readonly InMemoryPreferences _preferences = new();
    private readonly IAccesTokenProvider _provider;

    public AccesTokenProviderTests()
    {
        // The in-memory store is added after AddApplication, and the container resolves the last
        // registration, so whatever a test puts in _preferences.Values is what the provider reads.
        _provider = new ServiceCollection().AddApplication()
            .AddSingleton<IPreferencesStorage>(_preferences)
            .BuildServiceProvider().GetRequiredService<IAccesTokenProvider>();
    }

    [Fact]
    public async Task Saved_token_comes_back_with_its_date()
    {
        // The culture differs between save and read, so this passes only if the saved date reads
        // back the same under any CurrentCulture.
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        await _provider.SaveAccessToken(new AccessToken { Access = "a", Refresh = "r" });
        CultureInfo.CurrentCulture = new CultureInfo("en-US"); // the device culture changed meanwhile

        var (token, updatedAt) = (await _provider.GetAccessToken())!.Value;
        Assert.Equal(("a", "r"), (token.Access, token.Refresh));
        // The date is set at save time, so it is only checked to lie within a minute of now.
        Assert.True(DateTimeOffset.Now - updatedAt < TimeSpan.FromMinutes(1));
    }

    [Fact]
    public async Task Mobile_data_needs_a_valid_pmid()
    {
        _preferences.Values["Pmid"] = "not a guid";
        Assert.True((await _provider.GetMobileData()).IsFailure);

        var pmid = Guid.NewGuid();
        _preferences.Values["Pmid"] = pmid.ToString();
        _preferences.Values["DeviceName"] = "Pixel";
        var data = (await _provider.GetMobileData()).Value;
        Assert.Equal((pmid, "Pixel"), (data.Pmid, data.DeviceName));
    }

    [Fact]
    public async Task Login_data_checks_phone_before_password()
    {
        // With neither value stored, the phone error comes first.
        Assert.Equal("Телефон не указан", (await _provider.GetLoginData()).Error);

        _preferences.Values["Phone"] = "+79123456789";
        Assert.Equal("Password is empty", (await _provider.GetLoginData()).Error);

        _preferences.Values["Password"] = "secret123";
        Assert.Equal("+79123456789", (await _provider.GetLoginData()).Value.Phone.Number);
    }

    [Fact]
    public async Task Network_id_is_unset_only_when_null()
    {
        Assert.True((await _provider.GetCurrentNetworkId()).IsFailure);

        // An empty string counts as set; only a missing key gives a failure.
        _preferences.Values["CurrentNetworkId"] = string.Empty;
        Assert.True((await _provider.GetCurrentNetworkId()).IsSuccess);
    }
}
