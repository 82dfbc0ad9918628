using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Core.ValueObjects;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.IntegrationClient.Internal;

/// <summary>
/// Hands out an access token: the stored one while younger than the lifetime, else a refreshed
/// one, else a new one from the stored login data. Whatever it gets is saved through the provider.
/// </summary>
internal class TokenManager
{
    private readonly IAccesTokenProvider _provider;
    private readonly Func<Phone, string, CancellationToken, Task<Result<AccessToken>>> _getToken;
    private readonly Func<AccessToken?, CancellationToken, Task<Result<AccessToken>>> _refreshToken;
    private readonly TimeSpan _lifetime;
    private readonly SemaphoreSlim _lock = new(1, 1);

    public TokenManager(IAccesTokenProvider provider,
        Func<Phone, string, CancellationToken, Task<Result<AccessToken>>> getToken,
        Func<AccessToken?, CancellationToken, Task<Result<AccessToken>>> refreshToken,
        TimeSpan lifetime)
    {
        _provider = provider;
        _getToken = getToken;
        _refreshToken = refreshToken;
        _lifetime = lifetime;
    }

    /// <summary>
    /// With forceRefresh the stored access token is not used even when it is still young, as after
    /// the server refused it.
    /// </summary>
    public async Task<Result<string>> GetAccessTokenAsync(bool forceRefresh = false, CancellationToken cancellation = default)
    {
        await _lock.WaitAsync(cancellation);
        try
        {
            var stored = await _provider.GetAccessToken();
            var token = stored?.token;

            if (!forceRefresh && !string.IsNullOrEmpty(token?.Access)
                && stored?.updatedAt is { } updatedAt && DateTimeOffset.Now - updatedAt < _lifetime)
                return token.Access;

            if (!string.IsNullOrEmpty(token?.Refresh))
            {
                var refreshed = await _refreshToken(token, cancellation);
                if (refreshed.IsSuccess && !string.IsNullOrEmpty(refreshed.Value.Access))
                    return await SaveAsync(refreshed.Value);
            }

            var loginData = await _provider.GetLoginData();
            if (loginData.IsFailure)
                return Result.Failure<string>(loginData.Error);

            var newToken = await _getToken(loginData.Value.Phone, loginData.Value.Password, cancellation);
            if (newToken.IsFailure)
                return Result.Failure<string>(newToken.Error);

            return await SaveAsync(newToken.Value);
        }
        finally
        {
            _lock.Release();
        }
    }

    private async Task<Result<string>> SaveAsync(AccessToken token)
    {
        await _provider.SaveAccessToken(token);
        return token.Access ?? string.Empty;
    }
}
