using Biometric.Mobile.Core.Abstractions.Services;

namespace Biometric.Mobile.Presentation;

public partial class App : Application
{
    private readonly IStartupServiceRunner _startupServiceRunner;
    private readonly IBackgroundServiceRunner _backgroundServiceRunner;
    private readonly IShellSwitcher _shellSwitcher;

    /// <summary>
    /// The background service runner is resolved here, before any startup service runs: the upload
    /// service sets the connection listener's handler with "=", and the terminal discovery adds
    /// its own with "+=" when the handlers are initialized at start.
    /// </summary>
    public App(IStartupServiceRunner startupServiceRunner, IBackgroundServiceRunner backgroundServiceRunner, IShellSwitcher shellSwitcher)
    {
        InitializeComponent();
        _startupServiceRunner = startupServiceRunner;
        _backgroundServiceRunner = backgroundServiceRunner;
        _shellSwitcher = shellSwitcher;
    }

    /// <summary>
    /// Starts on an empty page; the shell for the sign-in state comes once the database is migrated.
    /// </summary>
    protected override Window CreateWindow(IActivationState? activationState) => new(new ContentPage());

    protected override async void OnStart()
    {
        await _startupServiceRunner.Run();
        await _backgroundServiceRunner.Run();
        await _shellSwitcher.SwitchByAuthStateAsync();
    }

    protected override void OnSleep() => _backgroundServiceRunner.SuspendAll();

    protected override void OnResume() => _backgroundServiceRunner.ResumeAll();
}
