/*
 * Startup step that refreshes the stored work points from the integration API. When the fetch
 * fails, it logs the error and leaves the repository unchanged. Otherwise it saves each fetched
 * work point in turn.
 */
using System.Threading;
using System.Threading.Tasks;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;

using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Startup;

internal class UpdateWorkPointsStartup : IStartupService
{
    private readonly ILogger<UpdateWorkPointsStartup> _logger;
    private readonly IIntegrationApiClient _client;
    private readonly IWorkPointRepository _repository;

    public int Priority => 5;

    public UpdateWorkPointsStartup(
        ILogger<UpdateWorkPointsStartup> logger,
        IIntegrationApiClient client,
        IWorkPointRepository repository)
    {
        _logger = logger;
        _client = client;
        _repository = repository;
    }

    public async Task ExecuteAsync()
    {
        var workpointsResult = await _client.GetWorkPointsAsync();
        if (workpointsResult.IsFailure)
        {
            _logger.LogError("Failed to update data on startup, details: {details}", workpointsResult.Error);
            return;
        }

        // Saves run one at a time with CancellationToken.None, so they cannot be cancelled; a
        // throwing save is not caught here.
        foreach (var workpoint in workpointsResult.Value)
            await _repository.SaveAsync(workpoint, CancellationToken.None);
    }
}
