/*
 * Persistence contracts: shifts per terminal group, work points found by SSID or terminal group,
 * the main role per network, and a cleaner that wipes all tables or one network's data.
 */
using Biometric.Mobile.Core.Models;

namespace Biometric.Mobile.Core.Abstractions.Repository;

public interface IAttendanceRepository
{
    Task<IEnumerable<Attendance>> GetAllUnporcessedAttendancesAsync(Guid terminalGroupId, CancellationToken token = default);

    /// <summary>
    /// May give null, so callers must handle a group that has no shift yet.
    /// </summary>
    Task<Attendance?> GetLastAttendanceAsync(Guid terminalGroupId, CancellationToken token = default);

    Task SaveAsync(Attendance attendance, CancellationToken token = default);
}

public interface IWorkPointRepository
{
    Task<IEnumerable<WorkPoint>> GetAllWorkPoints(CancellationToken token = default);

    Task<WorkPoint?> GetWorkPointByNetworkSsid(string ssid, CancellationToken token = default);

    /// <summary>
    /// AttendancePolicy turns a null result here into a "not found" failure.
    /// </summary>
    Task<WorkPoint?> GetWorkPointTerminalGroupById(Guid terminalGroupId, CancellationToken token = default);

    Task SaveAsync(WorkPoint workPoint, CancellationToken token = default);
}

public interface IEmployeeDataRepository
{
    Task<Role?> GetMainRoleByNetworkId(Guid networkId);

    Task SaveRoleAsync(Role role);
}

public interface IDbCleanner
{
    Task CleanAllTables();

    Task RemoveNetwork(Guid networkId);
}
