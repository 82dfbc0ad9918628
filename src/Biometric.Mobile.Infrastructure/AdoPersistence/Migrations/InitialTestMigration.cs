/*
 * Creates two indexes on Attendances, one on TerminalGroupId and one on EmployeeId, then records
 * migration 1 in MigrationsHistory, all in one transaction.
 */
using Microsoft.Data.Sqlite;

namespace Biometric.Mobile.Infrastructure.Persistence.AdoPersistence.Migrations;

/// <summary>
/// Первая тестовая миграция.
/// </summary>
internal class InitialTestMigration : IMigration
{
    /// <inheritdoc/>
    public int Id => 1;

    /// <inheritdoc/>
    public string Name => nameof(InitialTestMigration);

    /// <inheritdoc/>
    public async Task ExecuteAsync(SqliteConnection connection)
    {
        // If any statement throws, the uncommitted transaction is rolled back on disposal, so no
        // index or history row is left behind.
        using var tx = connection.BeginTransaction();

        // This relies on Attendances already existing, which migration 0 ensures by running first.
        // IF NOT EXISTS lets an index that is already present pass without error.
        await Execute(connection, tx,
                      "CREATE INDEX IF NOT EXISTS IX_Attendances_TerminalGroupId ON Attendances (TerminalGroupId)");
        await Execute(connection, tx,
                      "CREATE INDEX IF NOT EXISTS IX_Attendances_EmployeeId ON Attendances (EmployeeId)");

        // Recording Id 1 here is what stops the runner from picking this migration again.
        await Execute(connection, tx, $"""
                                       INSERT INTO MigrationsHistory (Id, Name, AppliedAt)
                                       VALUES ({Id}, '{Name}', strftime('%Y-%m-%dT%H:%M:%fZ','now'))
                                       """);

        await tx.CommitAsync();
    }

    /// <summary>
    /// Выполнить команду.
    /// </summary>
    private async Task Execute(SqliteConnection c, SqliteTransaction t, string sql)
    {
        using var cmd = c.CreateCommand();
        cmd.Transaction = t;
        // The command must be bound to the open transaction, or Microsoft.Data.Sqlite rejects it.
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync();
    }
}
