/*
 * Carries the incoming registration URI whose query holds the code.
 */
namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Registration;

public record HandleRegistrationLinkRequest(Uri Uri);
