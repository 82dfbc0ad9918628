/*
 * Code-behind for the time control page that builds its XAML view and binds it to the injected
 * view model.
 */
using CommunityToolkit.Mvvm.Input;

namespace Biometric.Mobile.Presentation.Features.Main.TimeControl;

public partial class TimeControlPage : ContentPage
{
    public TimeControlPage(TimeControlViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }
}
