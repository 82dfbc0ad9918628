/*
 * Finishes sign-up: it creates the user on the server with the stored registration token and code,
 * then signs in with the stored phone and the new password. On success it saves the sign-in state
 * and tokens, switches the shell and runs the startup services. Every check returns a failure
 * Result instead of throwing, and steps before a failure are not undone.
 */
using CSharpFunctionalExtensions;
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.ValueObjects;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Registration
{
    /// <summary>
    /// The password is the only input for user creation, and the response carries no data.
    /// </summary>
    public record CreateUserRequest(string Password);

    public record CreateUserResponse();

    public class CreateUserUseCase(IIntegrationApiClient client, IPreferencesStorage preferences, IShellSwitcher shellSwitcher, IStartupServiceRunner startupServiceRunner) 
        : Abstractions.IUseCase<CreateUserRequest, CreateUserResponse>
    {
        private readonly IIntegrationApiClient _client = client;
        private readonly IPreferencesStorage _preferences = preferences;
        private readonly IShellSwitcher _shellSwitcher = shellSwitcher;
        private readonly IStartupServiceRunner _startupServiceRunner = startupServiceRunner;

        public async Task<Result<CreateUserResponse>> ExecuteAsync(CreateUserRequest request, CancellationToken cancellation = default)
        {
            // Both the token and the code must be non-empty, or the call fails before the server
            // is contacted.
            var token = await _preferences.GetAsync("RegistrationToken");
            if (string.IsNullOrEmpty(token))
            {
                return Result.Failure<CreateUserResponse>("Registration token are null or empty");
            }
        
            var code = await _preferences.GetAsync("RegistrationCode");
            if (string.IsNullOrEmpty(code))
            {
                return Result.Failure<CreateUserResponse>("Registration code are null or empty");
            }
        
            // A server failure is passed on with its own error text.
            var createUserResult = await _client.CreateUserAsync(request.Password, code, token);
            if (createUserResult.IsFailure)
            {
                return Result.Failure<CreateUserResponse>(createUserResult.Error);
            }

            // The password is saved right after the user is created, before the phone is checked,
            // so a later failure leaves it stored while IsLoggedIn stays unset.
            await _preferences.SetAsync("Password", request.Password);
        
            var phoneString = await _preferences.GetAsync("Phone");
            if (string.IsNullOrEmpty(phoneString))
            {
                return Result.Failure<CreateUserResponse>("Phone are null or empty");
            }
            
            // Phone.Create normalizes the number, e.g. "8 (912) 345-67-89" gives "+79123456789",
            // and this form replaces the raw stored phone below.
            var createPhoneResult = Phone.Create(phoneString);
            if (createPhoneResult.IsFailure)
            {
                return Result.Failure<CreateUserResponse>(createPhoneResult.Error);
            }

            var tokenResult = await _client.GetTokenAsync(createPhoneResult.Value, request.Password);
            if (tokenResult.IsFailure)
            {
                return Result.Failure<CreateUserResponse>(tokenResult.Error);
            }

            // A successful call that returns either token as null still fails, and none of the
            // values below are written.
            if (tokenResult.Value.Access == null || tokenResult.Value.Refresh == null)
            {
                return Result.Failure<CreateUserResponse>("Token are null");
            }
        
            await _preferences.SetAsync("IsLoggedIn", true);
            await _preferences.SetAsync("Phone", createPhoneResult.Value.Number);
            await _preferences.SetAsync("RegistrationLink", string.Empty);
            await _preferences.SetAsync("AccessToken", tokenResult.Value.Access);
            await _preferences.SetAsync("RefreshToken", tokenResult.Value.Refresh);
        
            // The shell is switched only after IsLoggedIn and the tokens are stored, and the
            // startup services run after that.
            await _shellSwitcher.SwitchByAuthStateAsync();
            await _startupServiceRunner.Run();
        
            return new CreateUserResponse();
        }
    }
}
