/*
 * Backs the phone-entry step of registration. It sends the phone number to the verification-code
 * use case. On success it moves on to the Verification page, and on failure it shows the use
 * case's error.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Auth.Registration;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Biometric.Mobile.Presentation.Features.Auth.Registration;

public partial class RegistrationViewModel : ObservableObject
{
    private readonly IUseCase<RequestVerificationCodeRequest, RequestVerificationCodeResponse>
        _requestVerificationCodeUseCase;

    /// <summary>
    /// The field starts with the "+7" prefix, and that text is sent as typed with no checks here.
    /// </summary>
    [ObservableProperty] private string _phone = "+7";
    [ObservableProperty] private bool _isErrorOccured;
    [ObservableProperty] private string _errorMessage = string.Empty;

    public RegistrationViewModel(
        IUseCase<RequestVerificationCodeRequest, RequestVerificationCodeResponse>
            requestVerificationCodeUseCase)
    {
        _requestVerificationCodeUseCase = requestVerificationCodeUseCase;
    }

    [RelayCommand]
    public async Task GetCodeAsync()
    {
        var response = await _requestVerificationCodeUseCase.ExecuteAsync(
            new RequestVerificationCodeRequest(Phone));

        // A success resets the flag to false, but the previous ErrorMessage text stays.
        IsErrorOccured = response.IsFailure;

        if (response.IsFailure)
        {
            ErrorMessage = response.Error;
            return;
        }

        // A relative route, so Verification is pushed on top of this page and back navigation
        // returns here.
        await Shell.Current.GoToAsync("Verification");
    }

    [RelayCommand]
    private async Task BackAsync()
    {
        // ".." goes back one level from this page.
        await Shell.Current.GoToAsync("..");
    }
}
