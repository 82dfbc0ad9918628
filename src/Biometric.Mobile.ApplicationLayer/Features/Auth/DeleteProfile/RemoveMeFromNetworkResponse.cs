/*
 * Empty result; success is reported only through the Result wrapper.
 */
namespace Biometric.Mobile.ApplicationLayer.Features.Auth.DeleteProfile;

public record RemoveMeFromNetworkResponse
{
}
