/*
 * Removes the user from one network after a yes/no confirmation. It follows the same order as
 * profile deletion: the server call comes first. Only on success is CurrentNetworkId blanked and
 * that network's local data removed. Unlike DeleteProfileUseCase, it leaves the login keys alone
 * and does not switch the shell.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.DeleteProfile;


public class RemoveMeFromNetworkUseCase : IUseCase<RemoveMeFromNetworkRequest, RemoveMeFromNetworkResponse>
{

	private readonly ILogger<RemoveMeFromNetworkUseCase> _logger;
	private readonly IIntegrationApiClient _client;
	private readonly IPreferencesStorage _preferencesStorage;
	private readonly IDialogService _dialog;
	private readonly IDbCleanner _dbCleanner;

	public RemoveMeFromNetworkUseCase(ILogger<RemoveMeFromNetworkUseCase> logger, IIntegrationApiClient integrationApiClient, IPreferencesStorage preferencesStorage, IDialogService dialog, IDbCleanner dbCleanner)
	{
		_logger = logger;
		_client = integrationApiClient;
		_preferencesStorage = preferencesStorage;
		_dialog = dialog;
		_dbCleanner = dbCleanner;
	}

	public async Task<Result<RemoveMeFromNetworkResponse>> ExecuteAsync(RemoveMeFromNetworkRequest request, CancellationToken cancellation = default)
	{
		var confirmed = await _dialog.ShowYesNoDialog("Удалить сеть", "Вы точно хотите удалить сеть? После этого вы больше не сможете работать в этой сети.", "Да", "Нет");
		if (!confirmed) return Result.Failure<RemoveMeFromNetworkResponse>("Action canceled by user");


		// The request's NetworkId drives both this server call and the local removal below.
		var serverResult = await _client.RemoveFromNetwork(request.NetworkId);
		if (serverResult.IsFailure)
		{
			await _dialog.ShowOkDialog("Произошла ошибка", serverResult.Error, "Ок");
			return Result.Failure<RemoveMeFromNetworkResponse>("Server return error: " + serverResult.Error);
		}

		await _preferencesStorage.SetAsync("CurrentNetworkId", string.Empty);

		// A local removal error is logged and swallowed, so the use case still succeeds once the
		// server has agreed.
		try
		{
			await _dbCleanner.RemoveNetwork(request.NetworkId);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error occured on remove network");
		}

		await _dialog.ShowOkDialog("Аккаунт удален", serverResult.Value, "Ок");

		return new RemoveMeFromNetworkResponse();
	}
}
