/*
 * Immutable request carrying the id of the network to leave, with positional construction and
 * deconstruction.
 */
namespace Biometric.Mobile.ApplicationLayer.Features.Auth.DeleteProfile;

public record RemoveMeFromNetworkRequest
{
	public Guid NetworkId { get; init; }

	public RemoveMeFromNetworkRequest(Guid NetworkId)
	{
		this.NetworkId = NetworkId;
	}

	public void Deconstruct(out Guid NetworkId)
	{
		NetworkId = this.NetworkId;
	}
}
