/*
 * Backs a login screen: edits to phone and password update validity flags through the generated
 * change hooks, and the login command checks the raw input, calls the injected login use case and
 * reports failures through the error flag and message. Other commands navigate to registration and
 * toggle password masking.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Auth.Login;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Controls;


namespace Biometric.Mobile.Presentation.Features.Auth.Login;
public partial class LoginViewModel : ObservableObject
{
	private readonly IUseCase<LoginRequest, LoginResponse> _loginUseCase;

    [ObservableProperty]
    bool _isPhoneValid;

    [ObservableProperty]
    bool _isPasswordValid;

    [ObservableProperty]
    bool _isErrorOccured;

    [ObservableProperty]
    bool _isPasswordHidden;

    public LoginViewModel(IUseCase<LoginRequest, LoginResponse> loginUseCase)
    {
        _loginUseCase = loginUseCase;
        IsPasswordHidden = true;
    }

    /// <summary>
    /// The starting value holds one digit, so the digit-count check in LoginAsync rejects it until
    /// ten more digits are typed.
    /// </summary>
    [ObservableProperty]
    private string _phone = "+7";

    [ObservableProperty]
    private string _password = string.Empty;

    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [RelayCommand]
    private async Task LoginAsync()
    {
        if (string.IsNullOrEmpty(Phone))
        {
            IsErrorOccured = true;
            ErrorMessage = "Введите телефон";
            return;
        }

        // Counts only digits in the text as typed, so spaces or dashes don't matter, and more than
        // 11 digits still passes.
        if (Phone.Count(char.IsDigit) < 11)
        {
            IsErrorOccured = true;
            ErrorMessage = "Телефон должен содержать 11 цифр";
            return;
        }

        if (string.IsNullOrEmpty(Password))
        {
            IsErrorOccured = true;
            ErrorMessage = "Введите пароль";
            return;
        }

        var request = new LoginRequest(Phone: Phone, Password: Password);

        var result = await _loginUseCase.ExecuteAsync(request);

        // On success only the flag is cleared, and ErrorMessage keeps its earlier text.
        if (result.IsSuccess)
        {
            IsErrorOccured = false;
            return;
        }

        IsErrorOccured = true;
        ErrorMessage = result.Error;
    }

    [RelayCommand]
    private async Task GoToRegistrationAsync()
    {
        await Shell.Current.GoToAsync("//HandleRegistrationLink");
    }

    [RelayCommand]
    private async Task ChangePasswordVisabilityAsync()
    {
        IsPasswordHidden = !IsPasswordHidden;
    }

    partial void OnPhoneChanged(string? value)
    {
        var digits = value?.Where(char.IsDigit).ToArray() ?? Array.Empty<char>();
        var phoneDigits = new string(digits);

        // Normalizes to a leading 7: "8 916 123-45-67" becomes 79161234567, and a ten-digit
        // 9161234567 gets a 7 prepended, so both give 11 digits.
        if (phoneDigits.StartsWith("8"))
            phoneDigits = "7" + phoneDigits[1..];
        if (!phoneDigits.StartsWith("7"))
            phoneDigits = "7" + phoneDigits;

        IsPhoneValid = phoneDigits.Length == 11;
    }

    partial void OnPasswordChanged(string value)
    {
        // A seven-character entry leaves the flag false, and eight or more sets it true.
        IsPasswordValid = Password.Length >= 8;
    }
}
