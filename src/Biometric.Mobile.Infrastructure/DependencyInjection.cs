/*
 * Wires the infrastructure layer into a service collection. AddInfrastructure adds the
 * repositories, the terminal API client and the UDP connection listener. AddEfDatabase and
 * AddAdoDatabase each add a SQLite persistence stack, either EF Core or ADO-based, along with a
 * startup service for the schema. Each method returns the same collection, so calls can be
 * chained.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Infrastructure.Clients;
using Biometric.Mobile.Infrastructure.Persistence.Ado;
using Biometric.Mobile.Infrastructure.Persistence.AdoPersistence.Migrations;
using Biometric.Mobile.Infrastructure.Persistence.AdoPersistence;
using Biometric.Mobile.Infrastructure.Persistence.EntityFramework;
using Microsoft.Extensions.Logging;
using Biometric.Mobile.Infrastructure.Services;

namespace Biometric.Mobile.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services)
    {
        // Transient means every resolution builds a new repository. If AddEfDatabase or
        // AddAdoDatabase also runs, a lookup of one repository interface returns whichever
        // registration was added last.
        services.AddTransient<IAttendanceRepository, AttendanceRepository>();
        services.AddTransient<IWorkPointRepository, WorkPointRepository>();
        services.AddTransient<IEmployeeDataRepository, EmployeeDataRepository>();
        services.AddTransient<IDbCleanner, DbCleanner>();
        services.AddTransient<ITerminalApiClient, TerminalApiClient>();

        // Only one concrete instance is registered. The two interface registrations below resolve
        // that same object, so the host running it as IBackgroundService and consumers using
        // IConnectionListener share one socket and one set of handlers.
        services.AddSingleton<ConnectionListener>();             
        services.AddSingleton<IConnectionListener>(serv => serv.GetRequiredService<ConnectionListener>()); 
        services.AddSingleton<IBackgroundService>(serv => serv.GetRequiredService<ConnectionListener>()); 

        return services;
    }

    public static IServiceCollection AddEfDatabase(this IServiceCollection services, string path)
    {
        // The factory is a singleton that creates a fresh AppDbContext per request against the
        // SQLite file at path. Only Error-level EF messages are written to the console.
        services.AddDbContextFactory<AppDbContext>(options =>
            options.UseSqlite($"Filename={path}")
                .LogTo(Console.WriteLine, LogLevel.Error),
        ServiceLifetime.Singleton);

        services.AddTransient<IStartupService, MigrateDbOnStartup>();
        services.AddTransient<IAttendanceRepository, AttendanceRepository>();
        services.AddTransient<IWorkPointRepository, WorkPointRepository>();
        services.AddTransient<IEmployeeDataRepository, EmployeeDataRepository>();
        services.AddTransient<IDbCleanner, DbCleanner>();

        return services;
    }

    public static IServiceCollection AddAdoDatabase(this IServiceCollection services, string path)
    {

        // This single instance is built at registration, so its connection string is fixed then
        // and shared by every ADO repository.
        services.AddSingleton<IDbConnectionFactory>(
            new DbConnectionFactory($"Data Source={path}"));

        services.AddTransient<IWorkPointRepository, AdoWorkPointRepository>();
        services.AddTransient<IAttendanceRepository, AdoAttendanceRepository>();
        services.AddTransient<IEmployeeDataRepository, AdoEmployeeDataRepository>();

        services.AddTransient<IDbCleanner, AdoDbCleanner>();

        services.AddTransient<IStartupService, AdoMigrateDbOnStartup>();
        // Resolving IEnumerable<IMigration> yields these four in the order they are registered
        // here.
        services.AddTransient<IMigration, BaselineEfSchemaMigration>();
        services.AddTransient<IMigration, InitialTestMigration>();
        services.AddTransient<IMigration, AddDefaultPmidToWorkPointMigration>();
        services.AddTransient<IMigration, AddAllowedBssidToWorkPointMigration>();

        return services;
    }
}
