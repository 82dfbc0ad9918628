/*
 * Shows a one-button dialog, or a two-button dialog that returns a bool.
 */
namespace Biometric.Mobile.Core.Abstractions.Services;

public interface IDialogService
{
    Task ShowOkDialog(string header, string message, string ok);

    Task<bool> ShowYesNoDialog(string header, string message, string yes, string no);
}
