/*
 * Login input: the raw phone text and password, passed unvalidated to LoginUseCase.
 */
namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Login;

public record LoginRequest(string Phone, string Password);
