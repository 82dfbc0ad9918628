/*
 * Accepts a registration URI only while IsLoggedIn is false. It reads the registration_code query
 * parameter, which must parse as a Guid. On success it stores the full link and the parsed code in
 * preferences, then asks the shell switcher to try navigating to registration. If either check
 * fails, it returns a failure with a Russian message and stores nothing.
 */
using System.Web;
using Biometric.Mobile.Core.Abstractions.Services;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Registration;

public class HandleRegistrationLinkUseCase(
    IShellSwitcher shellSwitcher,
    IPreferencesStorage preferencesStorage)
    : Abstractions.IUseCase<HandleRegistrationLinkRequest, HandleRegistrationLinkResponse>
{
    private readonly IShellSwitcher _shellSwitcher = shellSwitcher;
    private readonly IPreferencesStorage _preferencesStorage = preferencesStorage;

    public async Task<Result<HandleRegistrationLinkResponse>> ExecuteAsync(HandleRegistrationLinkRequest request, CancellationToken cancellation = default)
    {
        var isLoggedIn = await _preferencesStorage.GetAsync("IsLoggedIn", false);
        if (isLoggedIn)
        {
            return Result.Failure<HandleRegistrationLinkResponse>("Вы уже вошли");
        }
        
        var queryString = HttpUtility.ParseQueryString(request.Uri.Query);
        var rawRegistrationCode = queryString["registration_code"];        
        // A missing parameter yields null and fails the parse, as does non-Guid text; for example
        // ?registration_code=abc is rejected.
        var parsed = Guid.TryParse(rawRegistrationCode, out var registrationCode);
        if (!parsed)
        {
            return Result.Failure<HandleRegistrationLinkResponse>("Неправильный код регистрации");
        }

        await _preferencesStorage.SetAsync("RegistrationLink", request.Uri.ToString());
        // The stored code is the Guid's default ToString form, which is lowercase and hyphenated
        // whatever casing or braces the link used.
        await _preferencesStorage.SetAsync("RegistrationCode", registrationCode.ToString());
        await _shellSwitcher.TryNavigateToRegistrationAsync();
        return new HandleRegistrationLinkResponse();
    }
}
