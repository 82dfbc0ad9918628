/*
 * Adds the nullable AllowedWifiBssid column to WorkPoints and records migration 3 in
 * MigrationsHistory. Both statements run in one transaction, so the column and its history row are
 * committed together.
 */
using Microsoft.Data.Sqlite;

namespace Biometric.Mobile.Infrastructure.Persistence.AdoPersistence.Migrations;

/// <summary>
/// Добавляет поле AllowedWifiBssid
/// </summary>
internal class AddAllowedBssidToWorkPointMigration : IMigration
{
    /// <inheritdoc/>
    public int Id => 3;
    
    /// <inheritdoc/>
    public string Name => nameof(AddAllowedBssidToWorkPointMigration);
    
    /// <inheritdoc/>
    public async Task ExecuteAsync(SqliteConnection connection)
    {
        // Disposing tx without reaching CommitAsync rolls it back, so a failure leaves neither the
        // column nor the history row.
        using var tx = connection.BeginTransaction();

        await Execute(connection, tx, """
                                      ALTER TABLE WorkPoints
                                      ADD COLUMN AllowedWifiBssid TEXT NULL;
                                      """);

        // The runner skips this migration next time only because of this row. Without it, the
        // ALTER would run again and fail on the duplicate column.
        await Execute(connection, tx, $"""
                                       INSERT INTO MigrationsHistory (Id, Name, AppliedAt)
                                       VALUES ({Id}, '{Name}', strftime('%Y-%m-%dT%H:%M:%fZ','now'))
                                       """);

        await tx.CommitAsync();
    }


    /// <summary>
    /// Выполнить одну SQL-команду
    /// </summary>
    private async Task Execute(SqliteConnection c, SqliteTransaction t, string sql)
    {
        using var cmd = c.CreateCommand();
        // Microsoft.Data.Sqlite refuses to execute a command on a connection with a pending
        // transaction unless the command is bound to that transaction.
        cmd.Transaction = t;
        cmd.CommandText = sql;
        await cmd.ExecuteNonQueryAsync();
    }
}
