/*
 * Backs the screen where a registration link is entered or prefilled, checked and handed to the
 * registration-link use case. On page load, a link saved in preferences fills the field. Submit
 * rejects an empty field, then builds a Uri, picking the error text by how parsing failed. Only a
 * parsed link reaches the use case, and its result sets the error flag and message shown to the
 * user.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using System.Diagnostics.CodeAnalysis;
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Auth.Registration;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Biometric.Mobile.Presentation.Features.Auth.Registration;

public partial class HandleRegistrationLinkViewModel : ObservableObject
{
    private readonly IPreferencesStorage _preferences;

    private readonly IUseCase<HandleRegistrationLinkRequest, HandleRegistrationLinkResponse>
        _handleRegistrationLinkUseCase;

    [ObservableProperty] private string _registrationLink = string.Empty;
    [ObservableProperty] private bool _isErrorOccured;
    [ObservableProperty] private string _errorMessage = string.Empty;

    public HandleRegistrationLinkViewModel(
        IPreferencesStorage preferences,
        IUseCase<HandleRegistrationLinkRequest, HandleRegistrationLinkResponse>
            handleRegistrationLinkUseCase)
    {
        _preferences = preferences;
        _handleRegistrationLinkUseCase = handleRegistrationLinkUseCase;
    }

    [RelayCommand]
    private async Task PageLoadedAsync()
    {
        // A missing or empty saved value leaves the field as it is, so text the user already typed
        // is not cleared.
        var link = await _preferences.GetAsync("RegistrationLink");
            
        if (string.IsNullOrEmpty(link))
        {
            return;
        }
        
        RegistrationLink = link;
    }
    
    [RelayCommand]
    public async Task Submit()
    {
        Uri? uri = null;
        if (string.IsNullOrEmpty(RegistrationLink))
        {
            IsErrorOccured = true;
            ErrorMessage = "Введите ссылку";
            return;
        }

        try
        {
            // The string constructor needs an absolute URI, so a link without a scheme such as
            // "example.com/a" throws UriFormatException.
            uri = new Uri(RegistrationLink);
        }
        catch (UriFormatException)
        {
            IsErrorOccured = true;
            if (!(RegistrationLink.StartsWith("http://") || RegistrationLink.StartsWith("https://")))
            {
                ErrorMessage = "Не указан протокол";
                return;
            }
            
            ErrorMessage = "Некорректная ссылка";
            return;
        }
        catch (Exception e)
        {
            IsErrorOccured = true;
            ErrorMessage = $"Некорректная ссылка: {e.Message}";
            return;
        }
       
        var response = await _handleRegistrationLinkUseCase.ExecuteAsync(
            new HandleRegistrationLinkRequest(uri));

        // A success resets the flag to false and hides an earlier error, but ErrorMessage keeps
        // its old text.
        IsErrorOccured = response.IsFailure;
        
        if (response.IsFailure)
        {
            ErrorMessage = response.Error;
        }
    }

    [RelayCommand]
    private async Task GoToLoginAsync()
    {
        // The leading "//" makes this an absolute Shell route, so the Login page replaces the
        // current navigation stack.
        await Shell.Current.GoToAsync("//Login");
    }
}
