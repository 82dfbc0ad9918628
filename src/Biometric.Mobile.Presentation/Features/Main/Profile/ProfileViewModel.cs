/*
 * Backs the profile page with commands that load networks, go back, log out, delete the account
 * and leave a network, each passing a new request to an injected use case. Page load and leaving a
 * network both fetch networks through the load use case and then either replace Networks or set
 * IsErrorOccured and ErrorMessage. The toolkit attributes generate public properties with change
 * notification from the underscored fields, and a command from each private method.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Auth.DeleteProfile;
using Biometric.Mobile.ApplicationLayer.Features.Auth.Logout;
using Biometric.Mobile.ApplicationLayer.Features.Main.LoadNetworks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.Presentation.Features.Main.Profile;

public partial class ProfileViewModel : ObservableObject
{
    private readonly IUseCase<LogoutRequest, LogoutResponse> _logoutUseCase;
    private readonly IUseCase<DeleteProfileRequest, DeleteProfileResponse> _deleteProfile;
    private readonly IUseCase<LoadNetworksRequest, LoadNetworksResponse> _loadNetworks;
    private readonly IUseCase<RemoveMeFromNetworkRequest, RemoveMeFromNetworkResponse> _removeMeFromNetwork;

    public ProfileViewModel(IUseCase<LogoutRequest, LogoutResponse> logoutUseCase,
        IUseCase<DeleteProfileRequest, DeleteProfileResponse> deleteProfile,
        IUseCase<LoadNetworksRequest, LoadNetworksResponse> loadNetworks,
        IUseCase<RemoveMeFromNetworkRequest, RemoveMeFromNetworkResponse> removeMeFromNetwork)
    {
        _logoutUseCase = logoutUseCase;
        _deleteProfile = deleteProfile;
        _loadNetworks = loadNetworks;
        _removeMeFromNetwork = removeMeFromNetwork;
    }

    [ObservableProperty]
    private List<NetwrokView> _networks = [];
    [ObservableProperty]
    private bool _isErrorOccured;
    [ObservableProperty]
    private string _errorMessage = string.Empty;

    [RelayCommand]
    private async Task PageLoadedAsync()
    {
        var networksResult = await _loadNetworks.ExecuteAsync(new LoadNetworksRequest());

        // This is set before the branch so that a successful reload clears an earlier error flag,
        // while ErrorMessage keeps its last text.
        IsErrorOccured = networksResult.IsFailure;
        if (networksResult.IsFailure)
        {
            ErrorMessage = networksResult.Error;
            return;
        }

        // The result is copied into a new list and assigned whole so that the generated setter
        // raises change notification; adding items to the old list would raise none.
        Networks = networksResult.Value.Netwroks.ToList();
    }

    [RelayCommand]
    private async Task BackAsync()
    {
        // The ".." route tells Shell to pop back one page.
        await Shell.Current.GoToAsync("..");
    }

    [RelayCommand]
    private async Task LogoutAsync()
    {
        await _logoutUseCase.ExecuteAsync(new LogoutRequest());
    }

    [RelayCommand]
    private async Task DeleteAccountAsync()
    {
        await _deleteProfile.ExecuteAsync(new DeleteProfileRequest());
    }

    [RelayCommand]
    private async Task BlockNetwrokAsync(Guid networkId)
    {
        // The removal result is not checked, so the reload below runs whether or not the removal
        // succeeded.
        await _removeMeFromNetwork.ExecuteAsync(new RemoveMeFromNetworkRequest(networkId));

        var networksResult = await _loadNetworks.ExecuteAsync(new LoadNetworksRequest());

        IsErrorOccured = networksResult.IsFailure;
        if (networksResult.IsFailure)
        {
            ErrorMessage = networksResult.Error;
            return;
        }

        Networks = networksResult.Value.Netwroks.ToList();
    }
}
