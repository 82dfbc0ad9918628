using Microsoft.Data.Sqlite;

namespace Biometric.Mobile.Infrastructure.Persistence.AdoPersistence;

/// <summary>
/// One schema step; it records its own row in MigrationsHistory inside its transaction.
/// </summary>
public interface IMigration
{
    int Id { get; }

    string Name { get; }

    Task ExecuteAsync(SqliteConnection connection);
}
