/*
 * Registration screen whose constructor receives its view model.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Mobile.Presentation.Features.Auth.Registration;

public partial class RegistrationPage : ContentPage
{
    public RegistrationPage(RegistrationViewModel viewModel)
    {
        InitializeComponent();
        // Page bindings read from this view model.
        BindingContext = viewModel;
    }

}
