// Stand-in for the phone (host part only): one running app, its window, and the text commands.
using System.Globalization;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Presentation;
using Microsoft.Extensions.DependencyInjection;

namespace PhoneHost;

/// <summary>The real app running on the headless "phone". One session per process at a time: MAUI keeps
/// Application.Current, the Essentials and the dispatcher in statics.</summary>
public sealed class PhoneSession : IDisposable
{
    public const string Help = "commands: type N text | tap N | select N | refresh | tab N | back | wifi SSID [BSSID] | wifi off"
        + " | sleep | resume | wait [seconds] | quit; an empty line re-prints the screen; while a dialog waits, a line answers it";
    static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(300);
    MauiApp _mauiApp = null!;
    ScreenPrinter.Screen? _screen;
    Page? _shown;

    public static UiThread Ui => UiThread.Instance;
    public ConsoleDialogService Dialogs { get; } = new();
    public WifiStandIn Wifi { get; } = new();
    public IServiceProvider Services => _mauiApp.Services;
    public Application App { get; private set; } = null!;
    public Window Window { get; private set; } = null!;
    public Page? CurrentPage => Ui.Run(() => ScreenPrinter.CurrentPage(Window)).GetAwaiter().GetResult();

    /// <summary>Installs the stand-ins (app data in <paramref name="appDataDir"/>, else $BIOMETRIC_APPDATA, else ./phone-appdata),
    /// starts the app with <paramref name="services"/> added last, opens its window and waits until it is idle.
    /// [launcher], [share], [wifi], [dialog] and [crash] lines go to <paramref name="output"/> (default: the console).</summary>
    public static PhoneSession Start(TextWriter? output = null, string? appDataDir = null, Action<IServiceCollection>? services = null)
    {
        HeadlessPlatform.Out = TextWriter.Synchronized(output ?? Console.Out);
        HeadlessPlatform.Install(appDataDir ?? Environment.GetEnvironmentVariable("BIOMETRIC_APPDATA") ?? "phone-appdata");
        var session = new PhoneSession();
        Ui.Run(() => session.Boot(services)).GetAwaiter().GetResult();
        session.WaitIdleAsync().GetAwaiter().GetResult();
        return session;
    }

    void Boot(Action<IServiceCollection>? services)
    {
        _mauiApp = MauiProgram.CreateMauiApp(s =>
        {
            s.AddSingleton<IDialogService>(Dialogs).AddSingleton<IWifiService>(Wifi).AddSingleton<IWifiStateListener>(Wifi);
            services?.Invoke(s);
        });
        // As a platform does: the window gets a handler carrying the MauiContext (Shell resolves DI pages through it,
        // Loaded fires only under a window with a handler), then Created (Application.OnStart) and Activated.
        var context = new MauiContext(Services);
        App = (Application)Services.GetRequiredService<IApplication>();
        Window = (Window)((IApplication)App).CreateWindow(new ActivationState(context));
        Window.Handler = new HeadlessHandler(context);
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
    }

    /// <summary>Waits until the app is idle (a waiting dialog counts as idle). A page shown for the first time is created
    /// here, as a renderer would, and the work of its Loaded event is waited for too.</summary>
    public async Task WaitIdleAsync(TimeSpan? timeout = null)
    {
        while (true)
        {
            await Ui.WaitIdleAsync(Settle, () => Dialogs.IsWaiting, timeout ?? TimeSpan.FromSeconds(30));
            var page = await Ui.Run(() => ScreenPrinter.CurrentPage(Window));
            if (page == _shown) return;
            _shown = page;
        }
    }

    /// <summary>The current screen as text; its numbers are what type/tap/select act on next.</summary>
    public string Render() => Ui.Run(() => (_screen = ScreenPrinter.Print(Window, Dialogs.Question)).Text).GetAwaiter().GetResult();

    /// <summary>Runs one command line (see <see cref="Help"/>), or answers the waiting dialog with it, then waits until idle.</summary>
    public async Task ExecuteAsync(string line)
    {
        if (line.Split(' ', StringSplitOptions.RemoveEmptyEntries) is ["wait", ..] w && !Dialogs.IsWaiting)
            await Task.Delay(TimeSpan.FromSeconds(w.Length > 1 ? double.Parse(w[1], CultureInfo.InvariantCulture) : 1));
        else await Ui.Run(() => Execute(line.Trim()));
        await WaitIdleAsync();
    }

    void Execute(string line)
    {
        if (Dialogs.TryAnswer(line) || line.Length == 0) return;
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var n = parts.Length > 1 && int.TryParse(parts[1], out var i) ? i : -1;
        var screen = _screen ?? ScreenPrinter.Print(Window, null);
        _screen = null;
        var window = (IWindow)Window;
        switch (parts[0].ToLowerInvariant())
        {
            case "type": screen.Type(n, parts.Length > 2 ? parts[2] : ""); break;
            case "tap": screen.Tap(n); break;
            case "select": screen.Select(n); break;
            case "refresh": screen.Refresh(); break;
            case "tab": ScreenPrinter.Tab(Window, n); break;
            case "back": window.BackButtonClicked(); break;
            case "wifi" when parts.Length > 1 && parts[1] == "off": Wifi.Disconnect(); break;
            case "wifi" when parts.Length > 1: Wifi.Connect(parts[1], parts.Length > 2 ? parts[2] : null); break;
            case "sleep": window.Deactivated(); window.Stopped(); break; // Application.OnSleep
            case "resume": window.Resumed(); window.Activated(); break; // Application.OnResume
            default: throw new ArgumentException($"unknown command '{line}'. {Help}");
        }
    }

    /// <summary>Closes the window and disposes the app's services, which stops its background loops.</summary>
    public void Dispose() => Ui.Run(async () => { ((IWindow)Window).Destroying(); await _mauiApp.DisposeAsync(); }).GetAwaiter().GetResult();
}
