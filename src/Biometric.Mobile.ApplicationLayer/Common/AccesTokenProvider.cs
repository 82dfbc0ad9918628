/*
 * Reads and writes the app's stored session state through IPreferencesStorage under fixed string
 * keys. The getters turn stored strings into models: tokens with their save time, device data, the
 * current network id, and the saved phone and password. Invalid values come back as Result
 * failures rather than exceptions. SaveAccessToken writes the update date that GetAccessToken
 * later parses back.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Constants;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Core.ValueObjects;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Common;

internal class AccesTokenProvider : IAccesTokenProvider
{
	private readonly IPreferencesStorage _preferencesStorage;

	public AccesTokenProvider(IPreferencesStorage preferencesStorage)
	{
		_preferencesStorage = preferencesStorage;
	}
	
	public async Task<(AccessToken token, DateTimeOffset? updatedAt)?> GetAccessToken()
	{
		var access = await _preferencesStorage.GetAsync("AccessToken");
		var refresh = await _preferencesStorage.GetAsync("RefreshToken");
		
		var dateString = await _preferencesStorage.GetAsync(PreferenceKeys.AccessTokenUpdateDate);
		DateTimeOffset? dateTime = null;
		// A missing, empty or unparsable date leaves updatedAt null instead of failing, and the
		// tokens are returned either way.
		if(string.IsNullOrEmpty(dateString)==false && DateTimeOffset.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTimeOffset parsed))
		{
			dateTime = parsed;
		}

		

		return (new AccessToken { Access = access, Refresh = refresh }, dateTime);


	}


	public async Task<Result<MobileData>> GetMobileData()
	{
		var strPmid = await _preferencesStorage.GetAsync("Pmid");

		// Guid.TryParse also rejects null, so a missing Pmid returns this failure before any
		// device key is read.
		if(Guid.TryParse(strPmid, out var pmid) == false)
		{
			return Result.Failure<MobileData>("Failed to get device uniq id");
		}

		var deviceInfo = await _preferencesStorage.GetAsync("DeviceInfo");
		var deviceName = await _preferencesStorage.GetAsync("DeviceName");
		var osVersion = await _preferencesStorage.GetAsync("OSVersion");
		var mobileAppVersion = await _preferencesStorage.GetAsync("MobileAppVersion");


		return new MobileData
		{
			Pmid = pmid,
			DeviceInfo = deviceInfo,
			DeviceName = deviceName,
			MobileAppVersion = mobileAppVersion,
			OSVersion = osVersion
		};


	}
	public async Task<Result<string>> GetCurrentNetworkId()
	{
		var NetWorkId = await _preferencesStorage.GetAsync("CurrentNetworkId");
		// Only null counts as unset; a stored empty string passes through as a success.
		if(NetWorkId == null)
			return Result.Failure<string>("NetworkId not set");

		return NetWorkId;


	}



	public async Task SaveAccessToken(AccessToken token)
	{
		// Null token parts are written as empty strings, so the key is always set.
		await _preferencesStorage.SetAsync("AccessToken", token.Access ?? string.Empty);

		await _preferencesStorage.SetAsync("RefreshToken", token.Refresh ?? string.Empty);
		// Written with local time in the invariant round-trip format, so a culture change between
		// save and read leaves the date as it was.
		await _preferencesStorage.SetAsync(PreferenceKeys.AccessTokenUpdateDate, DateTime.Now.ToString("O", CultureInfo.InvariantCulture));
	}


	public async Task<Result<LoginData>> GetLoginData()
	{
		var phoneString = await _preferencesStorage.GetAsync("Phone");
		var password = await _preferencesStorage.GetAsync("Password");
		// The phone is checked before the password, so when both are invalid the phone error is
		// the one returned.
		var phoneResult = Phone.Create(phoneString);
		if(phoneResult.IsFailure)
			return Result.Failure<LoginData>(phoneResult.Error);
		if(string.IsNullOrEmpty(password))
			return Result.Failure<LoginData>("Password is empty");

		return new LoginData
		{
			Phone = phoneResult.Value,
			Password = password
		};
	}
}
