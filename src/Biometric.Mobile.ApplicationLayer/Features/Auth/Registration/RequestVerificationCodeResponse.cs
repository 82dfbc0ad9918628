/*
 * Empty record returned when a code request succeeds.
 */
namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Registration;

public record RequestVerificationCodeResponse;
