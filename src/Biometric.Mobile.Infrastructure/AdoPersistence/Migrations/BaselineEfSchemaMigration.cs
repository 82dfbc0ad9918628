/*
 * Creates the baseline schema for databases that may already contain these tables, and records
 * itself as migration 0. The baseline consists of the history table plus Attendances, Roles and
 * WorkPoints. Everything runs in one transaction, and every CREATE uses IF NOT EXISTS, so tables
 * already present keep their structure and data.
 */
using Microsoft.Data.Sqlite;

namespace Biometric.Mobile.Infrastructure.Persistence.AdoPersistence.Migrations;
internal sealed class BaselineEfSchemaMigration : IMigration
{
    /// <summary>
    /// Id 0 sorts before every other migration, so the tables exist before migration 1 indexes
    /// Attendances and migrations 2 and 3 alter WorkPoints.
    /// </summary>
    public int Id => 0;                               
    public string Name => "Baseline-EF-Schema";

    public async Task ExecuteAsync(SqliteConnection connection)
    {
        using var tx = connection.BeginTransaction();

        // When the runner has already created this table, IF NOT EXISTS makes this statement do
        // nothing.
        await Execute(connection, tx, """
CREATE TABLE IF NOT EXISTS MigrationsHistory (
    Id        INTEGER PRIMARY KEY,
    Name      TEXT NOT NULL,
    AppliedAt TEXT NOT NULL
);
""");

        bool hasAttendances = await IsTableExists(connection, tx, "Attendances");
        bool hasRoles       = await IsTableExists(connection, tx, "Roles");
        bool hasWorkPoints  = await IsTableExists(connection, tx, "WorkPoints");

        // If any of the three tables is missing, all three CREATE statements run, and IF NOT
        // EXISTS skips the existing ones. Example: if only Roles exists, Attendances and
        // WorkPoints are created and Roles is untouched.
        if (!hasAttendances || !hasRoles || !hasWorkPoints)
        {
            await Execute(connection, tx, """
CREATE TABLE IF NOT EXISTS Attendances (
    Id               TEXT    NOT NULL PRIMARY KEY,
    ClosedAt         TEXT    NULL,
    EmployeeId       TEXT    NOT NULL,
    IsSentToTerminal INTEGER NOT NULL,
    OpenedAt         TEXT    NOT NULL,
    RoleId           TEXT    NOT NULL,
    TerminalGroupId  TEXT    NOT NULL
);
""");

            await Execute(connection, tx, """
CREATE TABLE IF NOT EXISTS Roles (
    Id        TEXT    NOT NULL PRIMARY KEY,
    IsMain    INTEGER NOT NULL,
    Name      TEXT    NOT NULL,
    NetworkId TEXT    NOT NULL
);
""");

            // This column list has neither DefaultPmid nor AllowedWifiBssid; migrations 2 and 3
            // add them with ALTER TABLE.
            await Execute(connection, tx, """
CREATE TABLE IF NOT EXISTS WorkPoints (
    TerminalGroupId     TEXT    NOT NULL PRIMARY KEY,
    AllowedWifiSsid     TEXT    NULL,
    BiometricEmployeeId INTEGER NOT NULL,
    DeviceMode          TEXT    NOT NULL,
    EmployeeId          TEXT    NOT NULL,
    EmployeeName        TEXT    NOT NULL,
    IsOfflineAllowed    INTEGER NOT NULL,
    NetworkId           TEXT    NOT NULL,
    NetworkName         TEXT    NOT NULL,
    OrganizationId      TEXT    NOT NULL,
    OrganizationName    TEXT    NOT NULL,
    TerminalGroupName   TEXT    NOT NULL
);
""");
        }

        // This check keeps a second insert from hitting the primary key on Id when row 0 is
        // already recorded.
        if (!await IsApplied(connection, tx, Id))
        {
            // Id and Name are bound as $id and $name parameters through the local Execute helper.
            await Execute(connection, tx, """
INSERT INTO MigrationsHistory (Id, Name, AppliedAt)
VALUES ($id, $name, strftime('%Y-%m-%dT%H:%M:%fZ','now'))
""",
                          ("$id", Id), ("$name", Name));
        }

        await tx.CommitAsync();

        
        static async Task<bool> IsTableExists(SqliteConnection c, SqliteTransaction tx, string table)
        {
            using var cmd = c.CreateCommand();
            cmd.Transaction  = tx;
            cmd.CommandText  = "SELECT name FROM sqlite_master WHERE type='table' AND name=$t";
            cmd.Parameters.AddWithValue("$t", table);
            var val = await cmd.ExecuteScalarAsync();
            // ExecuteScalarAsync yields null when sqlite_master has no matching row. DBNull is
            // also treated as absent.
            return val is not null && val != DBNull.Value;
        }

        static async Task<bool> IsApplied(SqliteConnection c, SqliteTransaction tx, int id)
        {
            using var cmd = c.CreateCommand();
            cmd.Transaction  = tx;
            cmd.CommandText  = "SELECT 1 FROM MigrationsHistory WHERE Id=$id";
            cmd.Parameters.AddWithValue("$id", id);
            // Any matching row makes the scalar non-null; no row gives null, which means not
            // applied.
            return await cmd.ExecuteScalarAsync() is not null;
        }

        static async Task Execute(SqliteConnection c, SqliteTransaction tx,
                                  string sql, params (string, object?)[] ps)
        {
            using var cmd = c.CreateCommand();
            cmd.Transaction  = tx;
            cmd.CommandText  = sql;
            foreach (var (n, v) in ps)
                cmd.Parameters.AddWithValue(n, v ?? DBNull.Value);
            await cmd.ExecuteNonQueryAsync();
        }
    }
}
