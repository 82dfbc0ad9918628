/*
 * Reads and writes WorkPoint rows in the SQLite WorkPoints table. Each call uses its own
 * short-lived connection from the injected factory, which is disposed when the method ends. The
 * three lookups select the same fourteen columns and pass the reader to ReadWorkpointsFromDb,
 * which builds each WorkPoint through WorkPoint.Create and drops rows that fail there. SaveAsync
 * upserts on TerminalGroupId: it checks for an existing row, then updates or inserts, binding the
 * free-text columns through AddTextParameters. Null text values are written as empty strings, so a
 * value saved as null reads back as an empty string rather than null.
 */
using System.Globalization;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.Infrastructure.Persistence.Ado;

internal class AdoWorkPointRepository : IWorkPointRepository
{
    private readonly ILogger<AdoWorkPointRepository> _logger;
    /// <summary>
    /// Gives a fresh connection per request, and no connection is kept between calls, so each
    /// method must open the one it gets before running a command.
    /// </summary>
    private readonly IDbConnectionFactory _factory;

    public AdoWorkPointRepository(ILogger<AdoWorkPointRepository> logger, IDbConnectionFactory connectionFactory)
    {
        _logger = logger;
        _factory = connectionFactory;
    }

    /// <summary>
    /// Returns every row that passes WorkPoint.Create. Rows rejected there are only logged, so the
    /// count can be lower than the table's row count. An empty table gives an empty sequence.
    /// </summary>
    public async Task<IEnumerable<WorkPoint>> GetAllWorkPoints(CancellationToken token = default)
    {
        using var connection = _factory.GetConnection();

        await connection.OpenAsync(token);
        var command = new SqliteCommand("""

                SELECT
                    TerminalGroupId,
                    AllowedWifiSsid,
                    AllowedWifiBssid,
                    BiometricEmployeeId,
                    DeviceMode,
                    EmployeeId,
                    EmployeeName,
                    IsOfflineAllowed,
                    NetworkId,
                    NetworkName,
                    OrganizationId,
                    OrganizationName,
                    TerminalGroupName,
                    DefaultPmid
                FROM WorkPoints;
                """, connection);

        _logger.LogTrace("Trying to execute command {command}", command.CommandText);
        using var reader = await command.ExecuteReaderAsync();
        return await ReadWorkpointsFromDb(reader);
    }

    /// <summary>
    /// Finds the work point whose stored SSID equals the argument exactly, or returns null when
    /// none matches. If several rows share an SSID, the first row the query yields is returned.
    /// </summary>
    public async Task<WorkPoint?> GetWorkPointByNetworkSsid(string ssid, CancellationToken token = default)
    {
        using var connection = _factory.GetConnection();
        connection.Open();

        var command = new SqliteCommand("""

                SELECT
                    TerminalGroupId,
                    AllowedWifiSsid,
                    AllowedWifiBssid,
                    BiometricEmployeeId,
                    DeviceMode,
                    EmployeeId,
                    EmployeeName,
                    IsOfflineAllowed,
                    NetworkId,
                    NetworkName,
                    OrganizationId,
                    OrganizationName,
                    TerminalGroupName,
                    DefaultPmid
                FROM WorkPoints
                WHERE AllowedWifiSsid=@ssid;
                """, connection);
        // A null ssid is bound as an empty string, so it matches rows saved with a null
        // AllowedWifiSsid, which SaveAsync stores as ''.
        command.Parameters.AddWithValue("@ssid", ssid ?? string.Empty);

        _logger.LogTrace("Trying to execute command {command}", command.CommandText);
        using var reader = command.ExecuteReader();
        // FirstOrDefault runs only after ReadWorkpointsFromDb has read every matching row into a
        // list, so all matches are still built and checked by WorkPoint.Create.
        return (await ReadWorkpointsFromDb(reader, token)).FirstOrDefault();
    }

    /// <summary>
    /// Looks up one work point by terminal group id and returns null when no row matches. The id
    /// goes into the SQL in the Guid's default hyphenated text form, the same form SaveAsync
    /// writes, so the text comparison lines up.
    /// </summary>
    public async Task<WorkPoint?> GetWorkPointTerminalGroupById(Guid terminalGroupId, CancellationToken token = default)
    {
        using var connection = _factory.GetConnection();
        connection.Open();

        var command = new SqliteCommand($"""

                SELECT
                    TerminalGroupId,
                    AllowedWifiBssid,
                    AllowedWifiSsid,
                    BiometricEmployeeId,
                    DeviceMode,
                    EmployeeId,
                    EmployeeName,
                    IsOfflineAllowed,
                    NetworkId,
                    NetworkName,
                    OrganizationId,
                    OrganizationName,
                    TerminalGroupName,
                    DefaultPmid
                FROM WorkPoints
                WHERE TerminalGroupId='{terminalGroupId}';
                """, connection);

        _logger.LogTrace("Trying to execute command {command}", command.CommandText);
        using var reader = command.ExecuteReader();
        return (await ReadWorkpointsFromDb(reader, token)).FirstOrDefault();
    }

    /// <summary>
    /// Inserts the work point or, when a row with its TerminalGroupId already exists, overwrites
    /// every other column of that row. Either branch must report exactly one affected row,
    /// otherwise it throws an exception that carries the command text.
    /// </summary>
    public async Task SaveAsync(WorkPoint workPoint, CancellationToken token = default)
    {
        using var connection = _factory.GetConnection();

        await connection.OpenAsync();
        var searchCommand = new SqliteCommand($"SELECT * " +
            $"FROM WorkPoints WHERE TerminalGroupId='{workPoint.TerminalGroupId}'", connection);

        _logger.LogTrace("Trying to execute command {command}", searchCommand.CommandText);
        using var searchReader = searchCommand.ExecuteReader();
        // HasRows alone decides the branch. The reader is never advanced, only checked for at
        // least one matching row.
        if (searchReader.HasRows)
        {
            var updateCommand = new SqliteCommand($"""

                    UPDATE WorkPoints
                    SET 
                        AllowedWifiSsid=@allowedWifiSsid,
                        AllowedWifiBssid=@allowedWifiBssid,
                        BiometricEmployeeId={workPoint.BiometricEmployeeId},
                        DeviceMode='{workPoint.DeviceMode.ToString()}',
                        EmployeeId='{workPoint.EmployeeId}',
                        EmployeeName=@employeeName,
                        IsOfflineAllowed={workPoint.IsOfflineAllowed},
                        NetworkId='{workPoint.NetworkId}',
                        NetworkName=@networkName,
                        OrganizationId='{workPoint.OrganizationId}',
                        OrganizationName=@organizationName,
                        TerminalGroupName=@terminalGroupName,
                        DefaultPmid='{workPoint.DefaultPmid}'
                    WHERE 
                        TerminalGroupId='{workPoint.TerminalGroupId}'
                    """, connection);
            // Binds the six @ placeholders used in the statement text; the insert branch relies on
            // the same call.
            AddTextParameters(updateCommand, workPoint);

            _logger.LogTrace("Trying to execute command {command}", updateCommand.CommandText);
            var affectedRows = updateCommand.ExecuteNonQuery();
            _logger.LogTrace("Rows {number} affected", affectedRows);

            // Zero here means the WHERE clause matched nothing even though the check found a row.
            // More than one means several rows share this TerminalGroupId, and all of them were
            // overwritten before the throw.
            if (affectedRows != 1)
            {
                throw new Exception("Failed to execute command " + updateCommand.CommandText);
            }
        }
        else
        {
            var insertCommand = new SqliteCommand($"""

                    INSERT INTO WorkPoints (
                        TerminalGroupId, 
                        AllowedWifiSsid,
                        AllowedWifiBssid,
                        BiometricEmployeeId, 
                        DeviceMode, 
                        EmployeeId, 
                        EmployeeName, 
                        IsOfflineAllowed, 
                        NetworkId, 
                        NetworkName, 
                        OrganizationId, 
                        OrganizationName, 
                        TerminalGroupName,
                        DefaultPmid) 
                    VALUES (
                        '{workPoint.TerminalGroupId}', 
                        @allowedWifiSsid,
                        @allowedWifiBssid,
                        {workPoint.BiometricEmployeeId}, 
                        '{workPoint.DeviceMode.ToString()}', 
                        '{workPoint.EmployeeId}', 
                        @employeeName, 
                        {workPoint.IsOfflineAllowed}, 
                        '{workPoint.NetworkId}', 
                        @networkName, 
                        '{workPoint.OrganizationId}', 
                        @organizationName, 
                        @terminalGroupName,
                        '{workPoint.DefaultPmid}')
                    """, connection);
            AddTextParameters(insertCommand, workPoint);

            _logger.LogTrace("Trying to execute command {command}", insertCommand.CommandText);
            var affectedRows = insertCommand.ExecuteNonQuery();
            _logger.LogTrace("Rows {number} affected", affectedRows);

            if (affectedRows != 1)
            {
                throw new Exception("Failed to execute command " + insertCommand.CommandText);
            }
        }
    }

    /// <summary>
    /// Binds the six free-text columns shared by the UPDATE and INSERT statements. A null property
    /// is stored as an empty string, so a null EmployeeName is written as '' and later read back as
    /// "".
    /// </summary>
    private static void AddTextParameters(SqliteCommand command, WorkPoint workPoint)
    {
        command.Parameters.AddWithValue("@allowedWifiSsid", workPoint.AllowedWifiSsid ?? string.Empty);
        command.Parameters.AddWithValue("@allowedWifiBssid", workPoint.AllowedWifiBssid ?? string.Empty);
        command.Parameters.AddWithValue("@employeeName", workPoint.EmployeeName ?? string.Empty);
        command.Parameters.AddWithValue("@networkName", workPoint.NetworkName ?? string.Empty);
        command.Parameters.AddWithValue("@organizationName", workPoint.OrganizationName ?? string.Empty);
        command.Parameters.AddWithValue("@terminalGroupName", workPoint.TerminalGroupName ?? string.Empty);
    }

    /// <summary>
    /// Looks up every column ordinal by name once, before the loop, so the order of columns in the
    /// SELECT does not matter. GetWorkPointTerminalGroupById lists SSID and BSSID in swapped order
    /// and still reads correctly. All fourteen names must be in the result, because GetOrdinal is
    /// called for each.
    /// </summary>
    private async Task<IEnumerable<WorkPoint>> ReadWorkpointsFromDb(SqliteDataReader reader, CancellationToken token = default)
    {
        var oTerminalGroupId = reader.GetOrdinal(nameof(WorkPoint.TerminalGroupId));
        var oAllowedSsid = reader.GetOrdinal("AllowedWifiSsid");
        var oAllowedBssid = reader.GetOrdinal("AllowedWifiBssid");
        var oBiometricEmpId = reader.GetOrdinal(nameof(WorkPoint.BiometricEmployeeId));
        var oDeviceMode = reader.GetOrdinal(nameof(WorkPoint.DeviceMode));
        var oEmployeeId = reader.GetOrdinal(nameof(WorkPoint.EmployeeId));
        var oEmployeeName = reader.GetOrdinal(nameof(WorkPoint.EmployeeName));
        var oIsOfflineAllowed = reader.GetOrdinal(nameof(WorkPoint.IsOfflineAllowed));
        var oNetworkId = reader.GetOrdinal(nameof(WorkPoint.NetworkId));
        var oNetworkName = reader.GetOrdinal(nameof(WorkPoint.NetworkName));
        var oOrganizationId = reader.GetOrdinal(nameof(WorkPoint.OrganizationId));
        var oOrganizationName = reader.GetOrdinal(nameof(WorkPoint.OrganizationName));
        var oTerminalGroupName = reader.GetOrdinal(nameof(WorkPoint.TerminalGroupName));
        var oDefaultPmid = reader.GetOrdinal(nameof(WorkPoint.DefaultPmid));

        var workpoints = new List<WorkPoint>();

        while (await reader.ReadAsync())
        {
            // Cancellation is checked once per row, before parsing. A cancelled token stops the
            // read and throws, and the rows read so far are discarded.
            token.ThrowIfCancellationRequested();

            // The id columns use Guid.Parse, so malformed text throws and ends the whole read
            // rather than skipping the row. Only DefaultPmid is parsed leniently below.
            var terminalGroupId = Guid.Parse(reader.GetString(oTerminalGroupId), CultureInfo.InvariantCulture);
            // Only the SSID and BSSID columns are checked for NULL, and they come back as null
            // when the column is NULL.
            var allowedSsid = reader.IsDBNull(oAllowedSsid) ? null : reader.GetString(oAllowedSsid);
            var allowedBssid = reader.IsDBNull(oAllowedBssid) ? null : reader.GetString(oAllowedBssid);
            var empId = reader.GetInt32(oBiometricEmpId);
            var deviceMode = reader.GetString(oDeviceMode);
            var empAdId = Guid.Parse(reader.GetString(oEmployeeId), CultureInfo.InvariantCulture);
            var empName = reader.GetString(oEmployeeName);
            var offlineAllowed = reader.GetBoolean(oIsOfflineAllowed);
            var networkId = Guid.Parse(reader.GetString(oNetworkId), CultureInfo.InvariantCulture);
            var networkName = reader.GetString(oNetworkName);
            var orgId = Guid.Parse(reader.GetString(oOrganizationId), CultureInfo.InvariantCulture);
            var orgName = reader.GetString(oOrganizationName);
            var tgName = reader.GetString(oTerminalGroupName);

            // A NULL or unparseable DefaultPmid becomes null instead of failing. For example, a
            // stored '' makes TryParse return false and leaves defaultPmid null.
            Guid? defaultPmid = null;
            if (!reader.IsDBNull(oDefaultPmid) &&
                Guid.TryParse(reader.GetString(oDefaultPmid), CultureInfo.InvariantCulture, out var pmidValue))
            {
                defaultPmid = pmidValue;
            }

            // Maps the stored enum name back to UniqueDeviceMode, so "OnlyView" becomes OnlyView.
            // Any text not listed here falls back to WithOutVerification, which makes that
            // fallback the default mode for unknown values.
            var workPointDeviceMode = deviceMode switch
            {
                nameof(UniqueDeviceMode.OnlyOne) => UniqueDeviceMode.OnlyOne,
                nameof(UniqueDeviceMode.OnlyView) => UniqueDeviceMode.OnlyView,
                nameof(UniqueDeviceMode.WithOutVerification) => UniqueDeviceMode.WithOutVerification,
                _ => UniqueDeviceMode.WithOutVerification
            };

            // WorkPoint.Create returns a Result, and its outcome decides whether the row is kept.
            var createResult = WorkPoint.Create(networkId, networkName, orgId, orgName, terminalGroupId, tgName,
                allowedSsid, allowedBssid, offlineAllowed, workPointDeviceMode, empAdId, empId, empName, defaultPmid);

            // A failed row is logged as a warning and skipped rather than stopping the read, so
            // one bad row does not hide the others.
            if (createResult.IsFailure)
            {
                _logger.LogWarning("Failed to create workpoint, details {details}", createResult.Error);
            }
            else
            {
                _logger.LogTrace("Workpoint created {workpoint}", createResult.Value);
                workpoints.Add(createResult.Value);
            }
        }

         _logger.LogTrace("Total workpoints received from db {count}", workpoints.Count());
        return workpoints;
    }
}
