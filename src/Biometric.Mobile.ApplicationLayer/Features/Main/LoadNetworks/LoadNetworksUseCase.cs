/*
 * Builds a list of networks from every stored work point, with one view for each distinct network
 * id. Each view takes the network name and employee name from the first work point found for that
 * network.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.LoadNetworks;

public record NetwrokView(Guid NetworkId, string NetwrokName, string EmployeeName);

public record LoadNetworksRequest();

public record LoadNetworksResponse(IReadOnlyCollection<NetwrokView> Netwroks);

public class LoadNetworksUseCase : IUseCase<LoadNetworksRequest, LoadNetworksResponse>
{
    private readonly IWorkPointRepository _repository;

    public LoadNetworksUseCase(IWorkPointRepository repository)
    {
        _repository = repository;
    }

    public async Task<Result<LoadNetworksResponse>> ExecuteAsync(LoadNetworksRequest request, CancellationToken cancellation = default)
    {
        var workpoints = await _repository.GetAllWorkPoints();

        List<NetwrokView> networks = new List<NetwrokView>();

        // DistinctBy keeps the first work point for each NetworkId in the order the repository
        // returns them, so later work points of the same network add nothing. An empty repository
        // gives an empty list, which still counts as success.
        foreach (var summaryInfo in workpoints.DistinctBy(w => w.NetworkId))
        {
            networks.Add(new NetwrokView(summaryInfo.NetworkId, summaryInfo.NetworkName, summaryInfo.EmployeeName));
        }

        // The response is turned into a successful Result by an implicit conversion, and this
        // method never returns a failure.
        return new LoadNetworksResponse(networks);
    }
}
