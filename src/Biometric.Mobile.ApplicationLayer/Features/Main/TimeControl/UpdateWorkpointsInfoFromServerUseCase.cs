/*
 * Downloads all work points from the integration API and stores each one through the work point
 * repository, which is the source the network list is later read from. An API failure is passed on
 * unchanged as a failed Result before anything is written. A cancellation request seen after the
 * download throws OperationCanceledException.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;

public record UpdateWorkpointsFromServerRequest();

public record UpdateWorkpointsFromServerResponse();

public class UpdateWorkpointsInfoFromServerUseCase : IUseCase<UpdateWorkpointsFromServerRequest, UpdateWorkpointsFromServerResponse>
{
    private readonly IIntegrationApiClient _client;
    private readonly IWorkPointRepository _repository;

    public UpdateWorkpointsInfoFromServerUseCase(IIntegrationApiClient client, IWorkPointRepository repository)
    {
        _client = client;
        _repository = repository;
    }

    public async Task<Result<UpdateWorkpointsFromServerResponse>> ExecuteAsync(UpdateWorkpointsFromServerRequest request, CancellationToken cancellation = default)
    {
        var getWorkPointsResult = await _client.GetWorkPointsAsync();

        if (getWorkPointsResult.IsFailure)
            return Result.Failure<UpdateWorkpointsFromServerResponse>(getWorkPointsResult.Error);

        // This is the only cancellation point. Neither the API call nor the saves receive the
        // token.
        if (cancellation.IsCancellationRequested)
            cancellation.ThrowIfCancellationRequested();

        // Saves run one after another, each awaited before the next. An exception from SaveAsync
        // stops the loop and propagates, and work points saved before it stay written.
        foreach (var workpoint in getWorkPointsResult.Value)
        {
            await _repository.SaveAsync(workpoint);
        }

        // A successful empty response means every returned work point was saved, including when
        // the API returned none.
        return new UpdateWorkpointsFromServerResponse();
    }
}
