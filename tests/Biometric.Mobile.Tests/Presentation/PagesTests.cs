/*
 * Starts the app through the test helper and checks that each page resolved from the session
 * carries its matching view model as binding context. It also checks that the login screen shows a
 * validation message when the phone field is left blank.
 */
using Biometric.Mobile.Presentation.Features.Auth.Login;
using Biometric.Mobile.Presentation.Features.Auth.Registration;
using Biometric.Mobile.Presentation.Features.Main.ChangeWorkPoint;
using Biometric.Mobile.Presentation.Features.Main.Profile;
using Biometric.Mobile.Presentation.Features.Main.TimeControl;
using Biometric.Mobile.Tests.Helpers;
using Xunit;

namespace Biometric.Mobile.Tests.Presentation;

public class PagesTests
{
    [Fact]
    public void Every_page_builds_with_its_view_model()
    {
        // The out value is not needed here, and `using` disposes the session when the test ends.
        using var session = App.Start(out _);

        Assert.IsType<LoginViewModel>(session.Get<LoginPage>().BindingContext);
        Assert.IsType<HandleRegistrationLinkViewModel>(session.Get<HandleRegistrationLinkPage>().BindingContext);
        Assert.IsType<RegistrationViewModel>(session.Get<RegistrationPage>().BindingContext);
        Assert.IsType<VerificationCodeViewModel>(session.Get<VerificationCodePage>().BindingContext);
        Assert.IsType<CreatePasswordViewModel>(session.Get<CreatePasswordPage>().BindingContext);
        Assert.IsType<TimeControlViewModel>(session.Get<TimeControlPage>().BindingContext);
        Assert.IsType<ChangeWorkPointViewModel>(session.Get<ChangeWorkPointPage>().BindingContext);
        Assert.IsType<ProfileViewModel>(session.Get<ProfilePage>().BindingContext);
    }

    [Fact]
    public async Task Login_refuses_an_empty_phone()
    {
        using var session = App.Start(out _);

        // The trailing space leaves the typed text empty, so tapping element 4 has to trigger the
        // empty-phone check that the rendered screen is searched for below.
        await session.ExecuteAsync("type 1 ");
        await session.ExecuteAsync("tap 4");

        Assert.Contains("Введите телефон", session.Render());
    }
}
