/*
 * Confirms a registration verification code. It reads the phone number stored under the Phone key
 * and validates it as a Phone value object. It then sends the phone and the code to the
 * integration API, and on success stores the returned value as the registration token. A failure
 * in validation or in the API call comes back as a failed Result, and nothing is written.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.ValueObjects;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Registration
{
    public record ConfirmVerificationCodeRequest(string Code);

    public record ConfirmVerificationCodeResponse();

    public class ConfirmVerificationCodeUseCase : IUseCase<ConfirmVerificationCodeRequest, ConfirmVerificationCodeResponse>
    {
        private readonly IIntegrationApiClient _client;
        private readonly IPreferencesStorage _preferences;

        public ConfirmVerificationCodeUseCase(IIntegrationApiClient client, IPreferencesStorage preferences)
        {
            _client = client;
            _preferences = preferences;
        }

        public async Task<Result<ConfirmVerificationCodeResponse>> ExecuteAsync(ConfirmVerificationCodeRequest request, CancellationToken cancellation = default)
        {
            var phoneStr = await _preferences.GetAsync("Phone");
            // A missing or malformed stored phone fails here, before any network call is made.
            var phoneResult = Core.ValueObjects.Phone.Create(phoneStr);

            if(phoneResult.IsFailure)
            {
                return Result.Failure<ConfirmVerificationCodeResponse>(phoneResult.Error);
            }

            var registrationResult = await _client.ConfirmVerificationCodeAsync(phoneResult.Value, request.Code);

            if(registrationResult.IsFailure)
            {
                return Result.Failure<ConfirmVerificationCodeResponse>(registrationResult.Error);
            }

            // Written only after the API call succeeds, so a rejected code leaves any earlier
            // RegistrationToken untouched.
            await _preferences.SetAsync("RegistrationToken", registrationResult.Value);

            return new ConfirmVerificationCodeResponse();
        }
    }
}
