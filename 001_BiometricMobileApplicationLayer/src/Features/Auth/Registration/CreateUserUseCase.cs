using CSharpFunctionalExtensions;
using Biometric.Mobile.ApplicationLayer.Abstractions;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Registration
{
    /// <summary>
    /// The password is the only input for user creation, and the response carries no data.
    /// </summary>
    public record CreateUserRequest(string Password);

    public record CreateUserResponse();
}
