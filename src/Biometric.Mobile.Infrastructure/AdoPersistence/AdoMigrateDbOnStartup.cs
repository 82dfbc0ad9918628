/*
 * Brings the SQLite schema up to date at startup. It opens one connection and makes sure the
 * history table exists. It then reads the Ids already recorded there and runs every registered
 * migration whose Id is missing, lowest Id first. The runner only reads history; each migration
 * writes its own history row inside its own transaction.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using Biometric.Mobile.Infrastructure.Persistence.Ado;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.Infrastructure.Persistence.AdoPersistence;

/// <summary>
/// Сервис, который выполняется при запуске БД и накатывает все новые миграции.
/// </summary>
internal class AdoMigrateDbOnStartup(
    ILogger<AdoMigrateDbOnStartup> logger,
    IDbConnectionFactory factory,
    IEnumerable<IMigration> migrations)
    : IStartupService
{
    /// <summary>
    /// Приоритет выполнения сервиса.
    /// </summary>
    public int Priority => 100;

    /// <summary>
    /// Накатить все новые миграции, которые еще не применены.
    /// </summary>
    public async Task ExecuteAsync()
    {
        // One connection is shared by every migration in this run and is disposed when the method
        // returns.
        using var connection = factory.GetConnection();
        await connection.OpenAsync();

        // Must come before GetAppliedIdsAsync, because on a fresh database the SELECT on
        // MigrationsHistory would fail with no such table.
        await EnsureHistoryAsync(connection);

        var applied  = await GetAppliedIdsAsync(connection);
        // Example: with migrations 0, 1, 2 and 3 registered and Ids 0 and 1 recorded, pending is 2
        // then 3. The ordering matters because later migrations alter tables created by earlier
        // ones.
        var pending  = migrations
                      .OrderBy(m => m.Id)
                      .Where(m => !applied.Contains(m.Id))
                      .ToList();

        if (pending.Count == 0)
        {
            logger.LogInformation("Database is up-to-date.");
            return;
        }

        foreach (var migration in pending)
        {
            logger.LogTrace("Applying migration {Id}:{Name}…",
                migration.Id, migration.Name);

            // If this throws, the loop stops and the exception leaves the method. Earlier
            // migrations stay committed, so the next startup resumes at the failed one.
            await migration.ExecuteAsync(connection);

            logger.LogInformation("Applied migration {Id}:{Name}.",
                migration.Id, migration.Name);
        }
    }

    private static async Task EnsureHistoryAsync(SqliteConnection c)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = """
CREATE TABLE IF NOT EXISTS MigrationsHistory(
    Id INTEGER PRIMARY KEY,
    Name TEXT NOT NULL,
    AppliedAt TEXT NOT NULL
);
""";
        await cmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// Returns an empty set on a fresh database, which makes every migration pending.
    /// </summary>
    private static async Task<HashSet<int>> GetAppliedIdsAsync(SqliteConnection c)
    {
        using var cmd = c.CreateCommand();
        cmd.CommandText = "SELECT Id FROM MigrationsHistory";

        var set = new HashSet<int>();
        using var r = await cmd.ExecuteReaderAsync();
        while (await r.ReadAsync())
            set.Add(r.GetInt32(0));

        return set;
    }
}
