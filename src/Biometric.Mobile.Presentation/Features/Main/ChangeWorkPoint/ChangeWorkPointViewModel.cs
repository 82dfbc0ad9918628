/*
 * Lists the work points the user can pick and sends each new selection to the change use case.
 * PageLoadedAsync fills WorkPoints and CurrentWorkPoint from the load use case, and the generated
 * change hook for CurrentWorkPoint then starts ChangeWorkPointAsync. Load and change outcomes are
 * both reported through IsErrorOccured and ErrorMessage.
 */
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
    private readonly ChangeWorkPointUseCase _changeWorkPointUseCase;

    [ObservableProperty] private List<WorkPoint> _workPoints = new List<WorkPoint>();
    [ObservableProperty] private WorkPoint _currentWorkPoint;

    [ObservableProperty] private bool _isErrorOccured;
    [ObservableProperty] private string _errorMessage = string.Empty;

    public ChangeWorkPointViewModel(IUseCase<LoadWorkpointDataRequest, LoadWorkpointDataResponse> loadWorkPointDataUse, ChangeWorkPointUseCase changeWorkPointUseCase) {
        _loadWorkPointDataUse = loadWorkPointDataUse;
        _changeWorkPointUseCase = changeWorkPointUseCase;
    }

    [RelayCommand]
    private async Task PageLoadedAsync() {
        var result = await _loadWorkPointDataUse.ExecuteAsync(new LoadWorkpointDataRequest());
        // Set before the branch so a successful load clears an earlier error; on failure the
        // previous list and selection stay as they were.
        IsErrorOccured = result.IsFailure;

        if (result.IsFailure) {
            ErrorMessage = result.Error;
            return;
        }

        // Assigned before the current point, so the list already holds the loaded items when the
        // selection is set.
        WorkPoints = result.Value.WorkPoints.ToList();
        CurrentWorkPoint = result.Value.Current;
    }

    /// <summary>
    /// Hands the selected work point on; the one set on load is already the current one.
    /// </summary>
    partial void OnCurrentWorkPointChanged(WorkPoint value) => _ = ChangeWorkPointAsync(value);

    /// <summary>
    /// Runs unawaited from the change hook, which the toolkit calls only when the new value differs
    /// from the old one; a null selection is ignored and leaves the error state unchanged.
    /// </summary>
    private async Task ChangeWorkPointAsync(WorkPoint value) {
        if (value is null)
            return;

        var result = await _changeWorkPointUseCase.ChangeCurrentWorkpointAsync(value.TerminalGroupId);
        IsErrorOccured = result.IsFailure;

        if (result.IsFailure)
            ErrorMessage = result.Error;
    }

    [RelayCommand]
    private async Task BackAsync() {
        await Shell.Current.GoToAsync("..");
    }
}
