/*
 * Validates the phone text and asks the integration API client to create a code for it. It stores
 * the returned value under BotUrl, along with the phone, in preferences. A validation or API
 * failure is passed on as a failed Result, and nothing is stored.
 */
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.ValueObjects;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Registration;

public class RequestVerificationCodeUseCase(IIntegrationApiClient client, IPreferencesStorage preferences)
    : Abstractions.IUseCase<RequestVerificationCodeRequest, RequestVerificationCodeResponse>
{
    private readonly IIntegrationApiClient _client = client;
    private readonly IPreferencesStorage _preferences = preferences;

    public async Task<Result<RequestVerificationCodeResponse>> ExecuteAsync(RequestVerificationCodeRequest request, CancellationToken cancellation = default)
    {
        var phone = request.Phone;
        var phoneResult = Phone.Create(phone);
        if (phoneResult.IsFailure)
        {
            return Result.Failure<RequestVerificationCodeResponse>(phoneResult.Error);
        }
        
        var apiResult = await _client.CreateCodeAsync(phoneResult.Value);
        
        if (apiResult.IsFailure)
        {
            return Result.Failure<RequestVerificationCodeResponse>(apiResult.Error);
        }
        
        await _preferences.SetAsync("BotUrl", apiResult.Value);
        // Stores the raw request string rather than phoneResult.Value.Number, the form
        // LoginUseCase saves under the same key.
        await _preferences.SetAsync("Phone", phone);
            
        return new RequestVerificationCodeResponse();
    }
}
