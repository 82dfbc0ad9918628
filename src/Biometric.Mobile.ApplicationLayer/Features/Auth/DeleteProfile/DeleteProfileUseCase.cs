/*
 * Deletes the user's profile after a yes/no confirmation. A declined dialog returns a failure
 * before any request is sent. The server is asked first; on failure its error is shown to the user
 * and returned, and nothing is cleared locally. Only after a server success are the stored keys
 * blanked, local tables cleaned, a result dialog shown and the shell switched.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.DeleteProfile;


public class DeleteProfileUseCase : IUseCase<DeleteProfileRequest, DeleteProfileResponse>
{

	private readonly ILogger<DeleteProfileUseCase> _logger;
	private readonly IIntegrationApiClient _client;
	private readonly IPreferencesStorage _preferencesStorage;
	private readonly IShellSwitcher _shellSwitcher;
	private readonly IDbCleanner _dbCleanner;
	private readonly IDialogService _dialog;

	public DeleteProfileUseCase(ILogger<DeleteProfileUseCase> logger,IIntegrationApiClient integrationApiClient, IPreferencesStorage preferencesStorage, IShellSwitcher shellSwitcher, IDbCleanner dbCleanner, IDialogService dialog)
	{
		_logger = logger;
		_client = integrationApiClient;
		_preferencesStorage = preferencesStorage;
		_shellSwitcher = shellSwitcher;
		_dbCleanner = dbCleanner;
		_dialog = dialog;
	}

	public async Task<Result<DeleteProfileResponse>> ExecuteAsync(DeleteProfileRequest request, CancellationToken cancellation = default)
	{

		 var confirmed = await _dialog.ShowYesNoDialog("Удалить профиль", "Вы точно хотите удалить профиль? Это действие нельзя отменить.", "Да", "Нет");
		 if (!confirmed) return Result.Failure<DeleteProfileResponse>("Action canceled by user");
			

		// On success its value is the message shown in the final dialog.
		var serverResult = await _client.DeleteProfileAsync();
		if (serverResult.IsFailure)
		{
			await _dialog.ShowOkDialog("Произошла ошибка", serverResult.Error, "Ок");
			 return Result.Failure<DeleteProfileResponse>("Server return error: " + serverResult.Error);
		}

		// Blanks the keys AccesTokenProvider reads, so GetLoginData can no longer succeed with an
		// empty password. Pmid and the device keys are left as they are.
		await _preferencesStorage.SetAsync("IsLoggedIn", false);
		await _preferencesStorage.SetAsync("Phone", string.Empty);
		await _preferencesStorage.SetAsync("Password", string.Empty);
		await _preferencesStorage.SetAsync("AccessToken", string.Empty);
		await _preferencesStorage.SetAsync("RefreshToken", string.Empty);
		await _preferencesStorage.SetAsync("RegistrationCode", string.Empty);
		await _preferencesStorage.SetAsync("RegistrationToken", string.Empty);
		await _preferencesStorage.SetAsync("CurrentTerminalGroupId", string.Empty);
		await _preferencesStorage.SetAsync("BotUrl", string.Empty);
		await _preferencesStorage.SetAsync("CurrentNetworkId", string.Empty);

		try
		{
			// A cleanup error is only logged; the server call has already succeeded, so the flow
			// still reports success.
			await _dbCleanner.CleanAllTables();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error occured on clean tables");
		}

		await _dialog.ShowOkDialog("Аккаунт удален", serverResult.Value, "Ок");

		// Runs last, after IsLoggedIn has been set to false above.
		await _shellSwitcher.SwitchByAuthStateAsync();
		return new DeleteProfileResponse();
	}
}
