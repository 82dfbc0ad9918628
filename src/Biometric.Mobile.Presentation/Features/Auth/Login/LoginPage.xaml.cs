/*
 * Login screen page that binds its XAML to the view model passed in.
 */
namespace Biometric.Mobile.Presentation.Features.Auth.Login;

public partial class LoginPage: ContentPage
{
    public LoginPage(LoginViewModel viewModel)
	{
        InitializeComponent();
        BindingContext = viewModel;
    }
}
