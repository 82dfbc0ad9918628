using Biometric.Mobile.Presentation.Features.Auth.Registration;

namespace Biometric.Mobile.Presentation.Shells;

public partial class GuestShell : Shell
{
    /// <summary>
    /// Shell for signed-out users: login, and sign-up from a registration link.
    /// </summary>
    public GuestShell()
    {
        InitializeComponent();

        // The sign-up steps open on top of the registration link page.
        Routing.RegisterRoute("Registration", typeof(RegistrationPage));
        Routing.RegisterRoute("Verification", typeof(VerificationCodePage));
        Routing.RegisterRoute("CreatePassword", typeof(CreatePasswordPage));
    }
}
