/*
 * Logs out only after the user confirms a yes/no dialog. It overwrites credentials, tokens,
 * registration values and the stored terminal group, network and bot URL with empty strings, sets
 * IsLoggedIn to false, and calls CleanAllTables on the database cleaner. It then switches the
 * shell by auth state. Declining the dialog returns a failure and changes nothing.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Features.Auth.Logout;

public class LogoutUseCase(
    IPreferencesStorage preferencesStorage,
    IShellSwitcher shellSwitcher,
    IDbCleanner dbCleanner,
    IDialogService dialog)
    : Abstractions.IUseCase<LogoutRequest, LogoutResponse>
{
    private readonly IPreferencesStorage _preferencesStorage = preferencesStorage;
    private readonly IShellSwitcher _shellSwitcher = shellSwitcher;
    private readonly IDbCleanner _dbCleanner = dbCleanner;
    private readonly IDialogService _dialog = dialog;
    
    public async Task<Result<LogoutResponse>> ExecuteAsync(LogoutRequest request, CancellationToken cancellation = default)
    {
        var result = await _dialog.ShowYesNoDialog("Выйти из аккаунта", "Вы точно хотите выйти?", "Да", "Нет");
        // A declining answer returns a failure before any preference or table is touched.
        if (!result)
        {
            return Result.Failure<LogoutResponse>("Action canceled by user");
        }
        
        // Keys are overwritten with empty strings rather than removed; RegistrationLink is not
        // among the keys reset here.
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
        
        // Tables are cleaned before the shell switch, so the switch happens only after both
        // preferences and database are cleared.
        await _dbCleanner.CleanAllTables();
        await _shellSwitcher.SwitchByAuthStateAsync();

        return new LogoutResponse();
    }
}
