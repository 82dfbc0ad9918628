/*
 * Resource dictionary that fills itself by calling InitializeComponent when constructed.
 */
using Microsoft.Maui.Controls;

namespace Biometric.Mobile.Presentation.Resources.Styles;

public partial class AppStyles : ResourceDictionary
{
    public AppStyles()
    {
        InitializeComponent();
    }
}
