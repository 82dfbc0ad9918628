using System.Collections.Generic;
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Features.Main.ChangeWorkPoint;
using Biometric.Mobile.Core.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using System.Linq;

namespace Biometric.Mobile.Presentation.Features.Main.ChangeWorkPoint;

public partial class ChangeWorkPointViewModel : ObservableObject {
    private readonly  IUseCase<LoadWorkpointDataRequest, LoadWorkpointDataResponse> _loadWorkPointDataUse;

    [ObservableProperty] private List<WorkPoint> _workPoints = new List<WorkPoint>();
    [ObservableProperty] private WorkPoint _currentWorkPoint;

    [ObservableProperty] private bool _isErrorOccured;
    [ObservableProperty] private string _errorMessage = string.Empty;

    public ChangeWorkPointViewModel(IUseCase<LoadWorkpointDataRequest, LoadWorkpointDataResponse> loadWorkPointDataUse) {
        _loadWorkPointDataUse = loadWorkPointDataUse;
    }

    [RelayCommand]
    private async Task PageLoadedAsync() {
        var result = await _loadWorkPointDataUse.ExecuteAsync(new LoadWorkpointDataRequest());
        // Set before the branch so a successful reload clears an earlier error flag. The old
        // ErrorMessage text is left unchanged.
        IsErrorOccured = result.IsFailure;

        if (result.IsFailure) {
            ErrorMessage = result.Error;
            return;
        }

        // ToList makes a new list reference, so the generated setter sees a change and notifies
        // bindings. On failure both properties keep their earlier values.
        WorkPoints = result.Value.WorkPoints.ToList();
        CurrentWorkPoint = result.Value.Current;
    }

    [RelayCommand]
    private async Task BackAsync() {
        await Shell.Current.GoToAsync("..");
    }
}
