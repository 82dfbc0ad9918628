/*
 * Gathers data for choosing a work point: every stored work point, plus the one whose terminal
 * group id matches the CurrentTerminalGroupId preference.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.ChangeWorkPoint
{
    public record LoadWorkpointDataRequest();

    public record LoadWorkpointDataResponse(WorkPoint? Current, IEnumerable<WorkPoint> WorkPoints);

    public class LoadWorkPointDataUseCase : IUseCase<LoadWorkpointDataRequest, LoadWorkpointDataResponse>
    {
        private readonly IPreferencesStorage _preferencesStorage;
        private readonly IServiceProvider _serviceProvider;

        public LoadWorkPointDataUseCase(IPreferencesStorage preferencesStorage, IServiceProvider serviceProvider)
        {
            _preferencesStorage = preferencesStorage;
            _serviceProvider = serviceProvider;
        }

        public async Task<Result<LoadWorkpointDataResponse>> ExecuteAsync(LoadWorkpointDataRequest request, CancellationToken cancellation = default)
        {
            var repo = _serviceProvider.GetRequiredService<IWorkPointRepository>();

            // May be null or empty when no work point has been selected yet; in that case nothing
            // matches and Current is null.
            var currentId = await _preferencesStorage.GetAsync("CurrentTerminalGroupId");
            var workPoints = await repo.GetAllWorkPoints();


            // Ids are compared as Guid.ToString() text, the lowercase hyphenated form that the
            // change use cases store. workPoints is enumerated once here by FirstOrDefault and
            // again by whoever reads WorkPoints.
            return new LoadWorkpointDataResponse
            (
                workPoints.FirstOrDefault(wp => wp.TerminalGroupId.ToString() == currentId),
                workPoints
            );
        }
    }
}
