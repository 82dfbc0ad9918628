/*
 * Collects a new password and its repeat, checks them locally, then passes the password to the
 * user-creation use case. Both the local checks and the use-case outcome are reported through
 * IsErrorOccured and ErrorMessage; the other commands go back one level in the Shell and flip
 * IsPasswordHidden.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Auth.Registration;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;

namespace Biometric.Mobile.Presentation.Features.Auth.Registration;

public partial class CreatePasswordViewModel : ObservableObject {
    private readonly IUseCase<CreateUserRequest, CreateUserResponse> _createUserUseCase;

    [ObservableProperty] private string _password = string.Empty;
    [ObservableProperty] private string _passwordRepeat = string.Empty;

    [ObservableProperty] private string _errorMessage = string.Empty;
    [ObservableProperty] private bool _isErrorOccured = false;

    /// <summary>
    /// Starts true; the visibility command inverts it on each call.
    /// </summary>
    [ObservableProperty] public bool _isPasswordHidden = true;

    public CreatePasswordViewModel(IUseCase<CreateUserRequest, CreateUserResponse> createUserUseCase) {
        _createUserUseCase = createUserUseCase;
    }


    /// <summary>
    /// Checks run in order and stop at the first failure, so a 7-character password reports only
    /// the length error even when the repeat differs.
    /// </summary>
    [RelayCommand]
    private async Task SubmitAsync() {

        if (Password == null) {
            IsErrorOccured = true;
            ErrorMessage = "Пароль не должен быть пустым";
            return;
        }

        if (Password.Length < 8) {
            IsErrorOccured = true;
            ErrorMessage = "Пароль должен быть не менее 8 символов";
            return;
        }

        if (PasswordRepeat == null) {
            IsErrorOccured = true;
            ErrorMessage = "Повтор пароля не должен быть пустым";
            return;
        }

        if (Password != PasswordRepeat) {
            IsErrorOccured = true;
            ErrorMessage = "Пароли должны совпадать";
            return;
        }

        var result = await _createUserUseCase.ExecuteAsync(
            new CreateUserRequest(Password)
        );

        // Set from the result either way, so a success clears an earlier error flag; ErrorMessage
        // keeps its old text and changes only on failure.
        IsErrorOccured = result.IsFailure;

        if (result.IsFailure) {
            ErrorMessage = result.Error;
        }
    }

    [RelayCommand]
    private async Task BackAsync() {
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task ChangePasswordVisabilityAsync() {
        IsPasswordHidden = !IsPasswordHidden;
    }

}
