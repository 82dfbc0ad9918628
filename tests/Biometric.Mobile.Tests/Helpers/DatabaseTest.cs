using Biometric.Mobile.ApplicationLayer;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Infrastructure;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Mobile.Tests.Helpers;

/// <summary>
/// The application and infrastructure layers as the app joins them, over a fresh migrated SQLite
/// file and in-memory preferences.
/// </summary>
public abstract class DatabaseTest : IDisposable
{
    protected readonly string DatabasePath = TestData.MigratedDatabase();
    protected readonly InMemoryPreferences Preferences = new();
    protected readonly ServiceProvider Services;

    protected DatabaseTest(Action<IServiceCollection>? configure = null)
    {
        var services = new ServiceCollection().AddLogging().AddApplication().AddInfrastructure()
            .AddAdoDatabase(DatabasePath).AddSingleton<IPreferencesStorage>(Preferences);
        configure?.Invoke(services);
        Services = services.BuildServiceProvider();
    }

    protected T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// Stores the work point with a main role of its network and makes it the current one.
    /// </summary>
    protected async Task<WorkPoint> SelectAsync(WorkPoint workPoint)
    {
        await Get<IWorkPointRepository>().SaveAsync(workPoint);
        await Get<IEmployeeDataRepository>().SaveRoleAsync(Role.Create(Guid.NewGuid(), "Main", true, workPoint.NetworkId).Value);
        Preferences.Values["CurrentTerminalGroupId"] = workPoint.TerminalGroupId.ToString();
        return workPoint;
    }

    public void Dispose()
    {
        Services.DisposeAsync().AsTask().GetAwaiter().GetResult();
        SqliteConnection.ClearAllPools();
        File.Delete(DatabasePath);
    }
}
