/*
 * Page code-behind that builds its XAML layout and binds it to the view model passed to the
 * constructor.
 */
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Presentation.Features.Main.ChangeWorkPoint;

namespace Biometric.Mobile.Presentation.Features.Main.ChangeWorkPoint
{
    public partial class ChangeWorkPointPage : ContentPage
    {
        public ChangeWorkPointPage(ChangeWorkPointViewModel viewModel)
        {
            InitializeComponent();
            // XAML bindings on this page resolve against this view model.
            BindingContext = viewModel;
        }
    }
}
