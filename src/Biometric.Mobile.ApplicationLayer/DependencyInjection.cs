/*
 * Registers the application layer in the service collection and returns it for chaining. A Scrutor
 * scan picks up the use cases, and each is then wrapped in an exception-handling decorator. Helper
 * services, startup steps, handlers, background services and their runners are added by hand.
 */
using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.ApplicationLayer.Common;
using Biometric.Mobile.ApplicationLayer.Common.Decorartors;
using Biometric.Mobile.ApplicationLayer.Common.Services;
using Biometric.Mobile.ApplicationLayer.Features.Main.AttendanceUpload;
using Biometric.Mobile.ApplicationLayer.Features.Main.ChangeWorkPoint;
using Biometric.Mobile.ApplicationLayer.Features.Main.TerminalDiscover;
using Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;
using Biometric.Mobile.ApplicationLayer.Startup;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Services;

using Microsoft.Extensions.DependencyInjection;

using Scrutor;

namespace Biometric.Mobile.ApplicationLayer;

public static class DependencyInjection
{
    public static IServiceCollection AddApplication(
        this IServiceCollection services)
    {
        // Each concrete class in the assembly of IUseCase<,> that is assignable to it is
        // registered as transient under every interface it implements.
        services.Scan(static s => s
            .FromAssembliesOf(typeof(IUseCase<,>))
            .AddClasses(c => c.AssignableTo(typeof(IUseCase<,>)))
            .AsImplementedInterfaces()
            .WithTransientLifetime());

        // TryDecorate wraps only registrations that already exist, so it must follow the scan;
        // each resolved use case then reaches callers through
        // ExceptionHandlingUseCaseDecorator<,>.
        services.TryDecorate(typeof(IUseCase<,>), typeof(ExceptionHandlingUseCaseDecorator<,>));

        services.AddTransient<IAccesTokenProvider, AccesTokenProvider>();
        services.AddTransient<IAttendancePolicy, AttendancePolicy>();
        // Not an IUseCase, so the scan above does not register it.
        services.AddTransient<ChangeWorkPointUseCase>();

        // All five are registered under IStartupService, so resolving IEnumerable<IStartupService>
        // yields every one of them.
        services.AddTransient<IStartupService, UpdateWorkPointsStartup>();
        services.AddTransient<IStartupService, UpdateRolesStartup>();
        services.AddTransient<IStartupService, FillDeviceDataStartup>();
        services.AddTransient<IStartupService, InitializeHandlers>();
        services.AddTransient<IStartupService, EnsureWorkPointSelectedAtStartup>();

        services.AddSingleton<IBackgroundService, AttendanceUploadBackgroundService>();
        // One singleton instance serves both ITerminalDiscoverService and IHandler through these
        // factories, so both share its state.
        services.AddSingleton<AutoTerminalGroupDiscover>();
        services.AddSingleton<ITerminalDiscoverService>(static serv => serv.GetRequiredService<AutoTerminalGroupDiscover>());
        services.AddSingleton<IHandler>(static serv => serv.GetRequiredService<AutoTerminalGroupDiscover>());
        services.AddTransient<IHandler, WorkPointSelectionHandler>();
        services.AddTransient<IStartupServiceRunner, StartupServiceRunner>();
        services.AddSingleton<IBackgroundServiceRunner, BackgroundServiceRunner>();
        return services;
    }
}
