/*
 * Builds the profile page's XAML view and binds it to the injected view model.
 */
namespace Biometric.Mobile.Presentation.Features.Main.Profile;

public partial class ProfilePage : ContentPage
{
	public ProfilePage(ProfileViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}
}
