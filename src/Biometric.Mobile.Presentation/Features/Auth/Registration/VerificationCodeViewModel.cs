/*
 * Drives the registration step where the user enters a verification code. The user can open a bot
 * link kept in preferences, or submit a code that is checked locally before the confirm use case
 * runs. A successful submit navigates to the password-creation route. Local check failures and use
 * case errors both report through IsErrorOccured and ErrorMessage.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Auth.Registration;
using Biometric.Mobile.Core.Abstractions.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Biometric.Mobile.Presentation.Features.Auth.Registration;

public partial class VerificationCodeViewModel : ObservableObject
{
    private readonly IPreferencesStorage _preferencesStorage;
    private readonly IUseCase<ConfirmVerificationCodeRequest, ConfirmVerificationCodeResponse> _confirmVerificationCodeUseCase;

    [ObservableProperty]
    private string _code = string.Empty;

    [ObservableProperty]
    private bool _isErrorOccured;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    public VerificationCodeViewModel(
        IPreferencesStorage preferencesStorage,
        IUseCase<ConfirmVerificationCodeRequest, ConfirmVerificationCodeResponse> confirmVerificationCodeUseCase)
    {
        _preferencesStorage = preferencesStorage;
        _confirmVerificationCodeUseCase = confirmVerificationCodeUseCase;
    }

    [RelayCommand]
    public async Task GoToTelegramAsync()
    {
        // A missing or empty stored value ends the command without opening anything.
        var botUrl = await _preferencesStorage.GetAsync("BotUrl");

        if (string.IsNullOrEmpty(botUrl))
        {
            return;
        }

        await Launcher.OpenAsync(botUrl);
    }

    [RelayCommand]
    public async Task SubmitAsync()
    {
        if (string.IsNullOrEmpty(Code))
        {
            IsErrorOccured = true;
            ErrorMessage = "Введите код";
            return;
        }

        // Runs only for non-empty input: "12a4" fails here, so the use case is never called.
        if (Code.Any(ch => !char.IsAsciiDigit(ch)))
        {
            IsErrorOccured = true;
            ErrorMessage = "Код может содержать только цифры";
            return;
        }

        var result = await _confirmVerificationCodeUseCase.ExecuteAsync(
            new ConfirmVerificationCodeRequest(Code));

        // Set before branching so that a successful retry clears a flag left by an earlier
        // failure.
        IsErrorOccured = result.IsFailure;

        if (result.IsFailure)
        {
            ErrorMessage = result.Error;
            return;
        }

        await Shell.Current.GoToAsync("CreatePassword");
    }

    [RelayCommand]
    private async Task BackAsync()
    {
        // ".." pops back one level in the Shell navigation stack.
        await Shell.Current.GoToAsync("..");
    }
}
