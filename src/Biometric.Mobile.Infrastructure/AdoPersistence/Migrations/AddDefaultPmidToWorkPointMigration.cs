/*
 * Adds the nullable DefaultPmid column to WorkPoints and writes history row 2 in the same
 * transaction. The schema change and its record therefore succeed or fail as a unit.
 */
using Microsoft.Data.Sqlite;

namespace Biometric.Mobile.Infrastructure.Persistence.AdoPersistence.Migrations;

/// <summary>
/// Добавить поле поумолнчанию PMID
/// </summary>
internal class AddDefaultPmidToWorkPointMigration : IMigration
{
    /// <inheritdoc/>
    public int Id => 2;

    /// <inheritdoc/>
    public string Name => nameof(AddDefaultPmidToWorkPointMigration);

    /// <inheritdoc/>
    public async Task ExecuteAsync(SqliteConnection connection)
    {
        // If either statement throws, the transaction is disposed uncommitted and rolled back, and
        // the runner retries this migration on the next startup.
        using var tx = connection.BeginTransaction();

        await Execute(connection, tx, """
                                      ALTER TABLE WorkPoints
                                      ADD COLUMN DefaultPmid TEXT NULL;
                                      """);

        // This row is what marks Id 2 as applied for the runner's next pass.
        await Execute(connection, tx, $"""
                                       INSERT INTO MigrationsHistory (Id, Name, AppliedAt)
                                       VALUES ({Id}, '{Name}', strftime('%Y-%m-%dT%H:%M:%fZ','now'))
                                       """);

        await tx.CommitAsync();
    }

    /// <summary>
    /// Выполнить команду
    /// </summary>
    private async Task Execute(SqliteConnection c, SqliteTransaction t, string sql)
    {
        using var cmd = c.CreateCommand();
        // The command must carry the open transaction, or Microsoft.Data.Sqlite throws.
        cmd.Transaction = t;
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync();
    }
}
