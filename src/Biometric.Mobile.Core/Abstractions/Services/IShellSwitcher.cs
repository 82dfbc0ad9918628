/*
 * Switches the app shell by auth state, or tries to open registration.
 */
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Abstractions.Services;

public interface IShellSwitcher
{
    Task SwitchByAuthStateAsync();

    Task<Result> TryNavigateToRegistrationAsync();
}
