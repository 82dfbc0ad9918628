/*
 * Registration page that shows the password form, bound to the view model its constructor
 * receives.
 */
namespace Biometric.Mobile.Presentation.Features.Auth.Registration;

public partial class CreatePasswordPage : ContentPage {

    public CreatePasswordPage(CreatePasswordViewModel viewModel) {
        InitializeComponent();
        BindingContext = viewModel;
    }

}
