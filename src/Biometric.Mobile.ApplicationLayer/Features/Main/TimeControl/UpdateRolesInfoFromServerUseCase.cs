/*
 * Fetches all roles from the integration API and saves each one through the employee data
 * repository. If the fetch fails, that error is returned as a failed Result and nothing is saved.
 * Cancellation is checked once, between the fetch and the saves, and it throws instead of
 * returning a failure.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;

public record UpdateRolesFromServerRequest();

public record UpdateRolesFromServerResponse();

public class UpdateRolesInfoFromServerUseCase : IUseCase<UpdateRolesFromServerRequest, UpdateRolesFromServerResponse>
{
    private readonly IIntegrationApiClient _client;
    private readonly IEmployeeDataRepository _employeeDataRepository;

    public UpdateRolesInfoFromServerUseCase(IIntegrationApiClient client, IEmployeeDataRepository employeeDataRepository)
    {
        _client = client;
        _employeeDataRepository = employeeDataRepository;
    }

    public async Task<Result<UpdateRolesFromServerResponse>> ExecuteAsync(UpdateRolesFromServerRequest request, CancellationToken cancellation = default)
    {
        var getRolesResult = await _client.GetRolesAsync();

        if (getRolesResult.IsFailure)
            return Result.Failure<UpdateRolesFromServerResponse>(getRolesResult.Error);

        // The token is not passed to the client or repository calls. Once saving has begun,
        // cancelling no longer stops the loop.
        if (cancellation.IsCancellationRequested)
            cancellation.ThrowIfCancellationRequested();

        // Roles are awaited one at a time in the order the API returned them. If a save throws,
        // the exception ends the loop and propagates, and the roles before it have already been
        // handed to the repository.
        foreach (var role in getRolesResult.Value)
        {
            await _employeeDataRepository.SaveRoleAsync(role);
        }

        // An empty role list also reaches here and succeeds without saving anything.
        return new UpdateRolesFromServerResponse();
    }
}
