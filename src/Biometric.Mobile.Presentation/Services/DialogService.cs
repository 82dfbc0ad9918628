/*
 * Shows modal alerts on the application's current main page and returns the alert's task so
 * callers can await dismissal; the yes/no variant resolves to true when the yes button is pressed.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Mobile.Presentation.Services;

internal class DialogService : IDialogService
{
    public Task ShowOkDialog(string header, string message, string ok)
    {
        return Application.Current.MainPage?.DisplayAlert(
            header,
            message,
            ok
        );
    }

    public Task<bool> ShowYesNoDialog(string header, string message, string yes, string no)
    {
        return Application.Current.MainPage?.DisplayAlert(
                   header,
                   message,
                   yes,
                   no
               );
    }
}
