using Biometric.Mobile.ApplicationLayer;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Domain;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Infrastructure;
using Biometric.Mobile.IntegrationClient;
using Biometric.Mobile.Presentation.Features.Auth.Login;
using Biometric.Mobile.Presentation.Features.Auth.Registration;
using Biometric.Mobile.Presentation.Features.Main.AttendanceHistory;
using Biometric.Mobile.Presentation.Features.Main.ChangeWorkPoint;
using Biometric.Mobile.Presentation.Features.Main.Profile;
using Biometric.Mobile.Presentation.Features.Main.TimeControl;
using Biometric.Mobile.Presentation.Services;
using Biometric.Mobile.Presentation.Shared;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
#if ANDROID
using Biometric.Mobile.Presentation.Platforms.Android.Services;
#endif

namespace Biometric.Mobile.Presentation;

public static class MauiProgram
{
    /// <summary>
    /// platformServices registers what only the host platform can give (Wi-Fi, dialogs); it runs
    /// last, so its registrations win.
    /// </summary>
    public static MauiApp CreateMauiApp(Action<IServiceCollection>? platformServices = null)
    {
        GlobalExceptionLogger.Init();
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            GlobalExceptionLogger.Log("unhandled", (Exception)e.ExceptionObject, "AppDomain.UnhandledException");
        TaskScheduler.UnobservedTaskException += (_, e) =>
            GlobalExceptionLogger.Log("unobserved", e.Exception, "TaskScheduler.UnobservedTaskException");

        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        // One file a day, app-yyyyMMdd.log, where ShareLogs looks for it.
        Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.File(Path.Combine(FileSystem.AppDataDirectory, "logs", "app-.log"), rollingInterval: RollingInterval.Day)
            .CreateLogger();
        builder.Logging.AddSerilog(Log.Logger, dispose: true);

        var services = builder.Services;
        services.AddApplication();
        services.AddInfrastructure();
        services.AddAdoDatabase(Path.Combine(FileSystem.AppDataDirectory, "app.db"));
        services.AddSingleton<IIntegrationApiClient, IntegrationApiClient>();

        services.AddSingleton<IPreferencesStorage, MauiPreferencesStorage>();
        services.AddSingleton<IShellSwitcher, ShellSwitcher>();
        services.AddSingleton<IDialogService, DialogService>();
        services.AddSingleton<IDomainEventDispatcher, InMemoryDomainEventDispatcher>();
        services.AddTransient<IStartupService, FillDeviceDataAtStartup>();
        services.AddTransient<IStartupService, FillSentryTagsAtStartup>();

        services.AddTransient<LoginPage>().AddTransient<LoginViewModel>();
        services.AddTransient<HandleRegistrationLinkPage>().AddTransient<HandleRegistrationLinkViewModel>();
        services.AddTransient<RegistrationPage>().AddTransient<RegistrationViewModel>();
        services.AddTransient<VerificationCodePage>().AddTransient<VerificationCodeViewModel>();
        services.AddTransient<CreatePasswordPage>().AddTransient<CreatePasswordViewModel>();
        services.AddTransient<TimeControlPage>().AddTransient<TimeControlViewModel>();
        services.AddTransient<ChangeWorkPointPage>().AddTransient<ChangeWorkPointViewModel>();
        services.AddTransient<ProfilePage>().AddTransient<ProfileViewModel>();
        services.AddTransient<AttendanceHistoryPage>();

#if ANDROID
        services.AddSingleton<IWifiService, AndroidWifiService>();
        services.AddSingleton<AndroidWifiStateListener>();
        services.AddSingleton<IWifiStateListener>(s => s.GetRequiredService<AndroidWifiStateListener>());
        services.AddSingleton<IBackgroundService>(s => s.GetRequiredService<AndroidWifiStateListener>());
#endif
        platformServices?.Invoke(services);

        return builder.Build();
    }
}
