/*
 * Declares the calls to the integration server: phone code, token issue and refresh, code
 * confirmation and user creation, roles, work points, profile deletion and leaving a network.
 * Every member returns a Result, so failure arrives as a Result error.
 */
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Core.ValueObjects;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Abstractions;

/// <summary>
/// The integration server's REST API as the use cases see it.
/// </summary>
public interface IIntegrationApiClient
{
    Task<Result<string>> CreateCodeAsync(Phone phone);

    Task<Result<AccessToken>> GetTokenAsync(Phone phone, string password);

    Task<Result<AccessToken>> RefreshTokenAsync(AccessToken currentToken);

    Task<Result<string>> ConfirmVerificationCodeAsync(Phone phone, string code);

    Task<Result<string>> CreateUserAsync(string password, string registrationCode, string registrationToken);

    Task<Result<IEnumerable<Role>>> GetRolesAsync();

    Task<Result<IEnumerable<WorkPoint>>> GetWorkPointsAsync();

    Task<Result<string>> DeleteProfileAsync();

    Task<Result<string>> RemoveFromNetwork(Guid network);
}
