/*
 * Chooses the root shell from the stored IsLoggedIn flag, and allows navigation to registration
 * only from the guest shell while logged out.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Presentation.Shells;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Presentation.Services;

internal class ShellSwitcher : IShellSwitcher
{
    private readonly IPreferencesStorage _preferencesStorage;

    public ShellSwitcher(IPreferencesStorage preferencesStorage) =>
        _preferencesStorage = preferencesStorage;

    public async Task SwitchByAuthStateAsync()
    {
        if (Application.Current == null)
            return;

        // A missing flag counts as logged out, so a fresh install gets GuestShell; each call
        // builds a new shell instance.
        var isLogged = await _preferencesStorage.GetAsync("IsLoggedIn", false);
        Application.Current.MainPage = isLogged
            ? new MainShell()
            : new GuestShell();
    }

    public async Task<Result> TryNavigateToRegistrationAsync()
    {
        if (await _preferencesStorage.GetAsync("IsLoggedIn", false)) return Result.Failure("Already logged in");

        if (Shell.Current is not GuestShell) 
            return Result.Failure("Wrong shell");

        // The leading "//" makes this an absolute route, replacing the current navigation stack.
        await Shell.Current.GoToAsync("//HandleRegistrationLink/Registration");
        return Result.Success();
    }
}
