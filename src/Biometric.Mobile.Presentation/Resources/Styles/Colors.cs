/*
 * Builds a resource dictionary whose entries come from its paired XAML markup.
 */
namespace Biometric.Mobile.Presentation.Resources.Styles
{
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            // Without this call, the dictionary holds none of its markup-declared resources.
            InitializeComponent();
        }
    }
}
