/*
 * Logs in by turning the phone text into a Phone value, asking the integration API client for a
 * token pair, and then storing the logged-in flag, the credentials and both tokens in preferences.
 * Only after those writes does it switch the shell by auth state and run the startup services.
 * Every failure path returns a failed Result before any preference is written, so a failed attempt
 * leaves the stored state as it was.
 */
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.ValueObjects;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Login;

public class LoginUseCase(
    ILogger<LoginUseCase> logger,
    IIntegrationApiClient apiClient,
    IPreferencesStorage preferencesStorage,
    IShellSwitcher shellSwitcher,
    IStartupServiceRunner startupServiceRunner)
    : Abstractions.IUseCase<LoginRequest, LoginResponse>
{
    private readonly ILogger<LoginUseCase> _logger = logger;
    private readonly IIntegrationApiClient _apiClient = apiClient;
    private readonly IPreferencesStorage _preferencesStorage = preferencesStorage;
    private readonly IShellSwitcher _shellSwitcher = shellSwitcher;
    private readonly IStartupServiceRunner _startupServiceRunner = startupServiceRunner;

    public async Task<Result<LoginResponse>> ExecuteAsync(LoginRequest request, CancellationToken cancellation = default)
    {
        var phoneResult = Phone.Create(request.Phone);
        if (phoneResult.IsFailure)
        {
            return Result.Failure<LoginResponse>(phoneResult.Error);
        }

        var result = await _apiClient.GetTokenAsync(phoneResult.Value, request.Password);
        if (result.IsFailure)
        {
            return Result.Failure<LoginResponse>(result.Error);
        }

        // A successful API call with either token null still counts as failure, so a half-filled
        // token pair is never stored.
        if (result.Value.Access == null || result.Value.Refresh == null)
        {
            return Result.Failure<LoginResponse>("Token are null");
        }
        
        await _preferencesStorage.SetAsync("IsLoggedIn", true);
        await _preferencesStorage.SetAsync("Phone", phoneResult.Value.Number);
        await _preferencesStorage.SetAsync("Password", request.Password);
        // A successful login overwrites any saved registration link with an empty string.
        await _preferencesStorage.SetAsync("RegistrationLink", string.Empty);
        await _preferencesStorage.SetAsync("AccessToken", result.Value.Access);
        await _preferencesStorage.SetAsync("RefreshToken", result.Value.Refresh);
        
        // Called only after every preference write above; the startup services run after the shell
        // switch completes.
        await _shellSwitcher.SwitchByAuthStateAsync();
        await _startupServiceRunner.Run();

        _logger.LogInformation("Successful login");
        
        return new LoginResponse();
    }
}
