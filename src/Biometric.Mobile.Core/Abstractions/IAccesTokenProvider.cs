/*
 * Source of stored session data: the saved token pair with its update time (possibly null), the
 * login data, the device data and the network id.
 */
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Abstractions;

public interface IAccesTokenProvider
{
    Task<(AccessToken token, DateTimeOffset? updatedAt)?> GetAccessToken();

    Task<Result<MobileData>> GetMobileData();

    Task<Result<string>> GetCurrentNetworkId();

    Task SaveAccessToken(AccessToken token);

    Task<Result<LoginData>> GetLoginData();
}
