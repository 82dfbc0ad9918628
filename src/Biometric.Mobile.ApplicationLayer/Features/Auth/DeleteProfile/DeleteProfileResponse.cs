/*
 * Empty record with no members, used as a response carrying no data.
 */
namespace Biometric.Mobile.ApplicationLayer.Features.Auth.DeleteProfile;

public record DeleteProfileResponse();
