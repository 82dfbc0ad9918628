/*
 * Empty record returned by LoginUseCase on success; it carries no data.
 */
namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Login;

public record LoginResponse();
