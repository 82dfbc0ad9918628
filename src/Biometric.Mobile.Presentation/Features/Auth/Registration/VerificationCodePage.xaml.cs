/*
 * Verification-code screen whose constructor receives its view model.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Mobile.Presentation.Features.Auth.Registration;

public partial class VerificationCodePage : ContentPage
{
    public VerificationCodePage(VerificationCodeViewModel viewModel)
    {
        InitializeComponent();
        // Page bindings read their values from this view model.
        BindingContext = viewModel;
    }
}
