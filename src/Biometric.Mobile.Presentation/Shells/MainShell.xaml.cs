/*
 * Code-behind for the signed-in shell: it loads its XAML, then registers two pages as routes that
 * relative GoToAsync calls can push.
 */
using Biometric.Mobile.Presentation.Features.Main.AttendanceHistory;
using Biometric.Mobile.Presentation.Features.Main.ChangeWorkPoint;
using Biometric.Mobile.Presentation.Features.Main.Profile;
using Biometric.Mobile.Presentation.Features.Main.TimeControl;

namespace Biometric.Mobile.Presentation.Shells;

public partial class MainShell : Shell
{
    public MainShell()
    {
        InitializeComponent();

        Routing.RegisterRoute("ChangeWorkPoint", typeof(ChangeWorkPointPage));
        Routing.RegisterRoute("Profile", typeof(ProfilePage));
    }
}
