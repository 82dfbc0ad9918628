/*
 * Startup step that refreshes the stored roles from the integration API. When the fetch fails, it
 * logs the error and leaves the stored roles untouched. Otherwise it saves each fetched role
 * through the employee data repository.
 */
using System.Threading.Tasks;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;

using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Startup;

public class UpdateRolesStartup : IStartupService
{
    private readonly ILogger<UpdateRolesStartup> _logger;
    private readonly IIntegrationApiClient _client;
    private readonly IEmployeeDataRepository _repository;

    public int Priority => 4;

    public UpdateRolesStartup(
        ILogger<UpdateRolesStartup> logger,
        IIntegrationApiClient client, 
        IEmployeeDataRepository repository)
    {
        _logger = logger;
        _client = client;
        _repository = repository;
    }

    public async Task ExecuteAsync()
    {
        var rolesResult = await _client.GetRolesAsync();
        if (rolesResult.IsFailure)
        {
            _logger.LogError("Failed to update data on startup, details: {details}", rolesResult.Error);
            return;
        }

        // Roles are saved one after another; an exception from a save is not caught here.
        foreach (var role in rolesResult.Value)
            await _repository.SaveRoleAsync(role);
    }
}
