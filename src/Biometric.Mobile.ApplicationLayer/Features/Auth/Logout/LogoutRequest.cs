/*
 * Empty record with no members, used as the logout request.
 */
namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Logout;

public record LogoutRequest();
