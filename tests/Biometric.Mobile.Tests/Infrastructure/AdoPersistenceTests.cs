/*
 * Tests the SQLite persistence layer directly against a freshly migrated file. It covers the
 * migration history and schema, upserts in the work point and attendance repositories, their
 * lookups, and removing one network's data. The attendance test switches the current culture
 * between saving and reading, so stored dates must read back correctly under another culture.
 */
using System.Globalization;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;
using Microsoft.Data.Sqlite;
using Biometric.Mobile.Tests.Helpers;
using Xunit;

namespace Biometric.Mobile.Tests.Infrastructure;

public class AdoPersistenceTests : DatabaseTest
{
    [Fact]
    public void Migrations_build_the_schema_once()
    {
        using var connection = new SqliteConnection($"Data Source={DatabasePath}");
        connection.Open();
        var command = connection.CreateCommand();
        // group_concat joins the applied migration ids with commas; 0,1,2,3 means four migrations,
        // each recorded once.
        command.CommandText = "SELECT group_concat(Id) FROM MigrationsHistory";
        Assert.Equal("0,1,2,3", command.ExecuteScalar());
        command.CommandText = "SELECT count(*) FROM pragma_table_info('WorkPoints') WHERE name IN ('DefaultPmid','AllowedWifiBssid')";
        Assert.Equal(2L, command.ExecuteScalar());

        // A second start finds nothing pending; the ALTER TABLE steps would fail if run again.
        TestData.MigratedDatabase(DatabasePath);
    }

    [Fact]
    public async Task Work_points_upsert_by_terminal_group_and_are_found_by_ssid()
    {
        var repository = Get<IWorkPointRepository>();
        var pmid = Guid.NewGuid();
        // OnlyOne with a default pmid, to check that a later save overwrites these values too.
        var first = TestData.WorkPoint(ssid: "Hall", mode: UniqueDeviceMode.OnlyOne, defaultPmid: pmid);
        await repository.SaveAsync(first);
        // Same network and terminal group, but a new SSID, BSSID and offline flag, with the
        // default mode and no pmid.
        var changed = TestData.WorkPoint(first.NetworkId, first.TerminalGroupId, "Bar", "AA:BB", true);
        await repository.SaveAsync(changed);

        // Two saves under one terminal group leave a single row holding the second save's values.
        var stored = Assert.Single(await repository.GetAllWorkPoints());
        Assert.Equal(("Bar", "AA:BB", true, UniqueDeviceMode.WithOutVerification, (Guid?)null),
            (stored.AllowedWifiSsid, stored.AllowedWifiBssid, stored.IsOfflineAllowed, stored.DeviceMode, stored.DefaultPmid));
        // The SSID lookup finds the point under its new SSID, and the old SSID finds nothing.
        Assert.Equal(first.TerminalGroupId, (await repository.GetWorkPointByNetworkSsid("Bar"))!.TerminalGroupId);
        Assert.Null(await repository.GetWorkPointByNetworkSsid("Hall"));

        // Saving the first point again restores its mode and pmid, so the upsert writes these
        // columns as well.
        await repository.SaveAsync(first);
        var restored = (await repository.GetWorkPointTerminalGroupById(first.TerminalGroupId))!;
        Assert.Equal((UniqueDeviceMode.OnlyOne, (Guid?)pmid), (restored.DeviceMode, restored.DefaultPmid));
    }

    [Fact]
    public async Task Attendances_upsert_and_filter_unsent_and_last()
    {
        var repository = Get<IAttendanceRepository>();
        // Saved under ru-RU, whose date and number formats differ from en-US.
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        var group = Guid.NewGuid();
        var older = Attendance.Create(group, Guid.NewGuid(), Guid.NewGuid()).Value;
        older.Close();
        // older is closed, marked sent and created first, so it is neither unsent nor the last
        // shift.
        older.ChangeSendingStatus(true);
        await repository.SaveAsync(older);
        var open = Attendance.Create(group, Guid.NewGuid(), Guid.NewGuid()).Value;
        await repository.SaveAsync(open);
        // A shift in another group must not appear in this group's queries.
        await repository.SaveAsync(Attendance.Create(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid()).Value);
        CultureInfo.CurrentCulture = new CultureInfo("en-US"); // the device culture changed meanwhile

        Assert.Equal(open.Id, Assert.Single(await repository.GetAllUnporcessedAttendancesAsync(group)).Id);
        var last = (await repository.GetLastAttendanceAsync(group))!;
        // The test expects OpenedAt to read back equal under en-US, so the stored format must not
        // depend on the culture it was written in.
        Assert.Equal((open.Id, open.OpenedAt), (last.Id, last.OpenedAt));
        Assert.Null(last.ClosedAt);

        last.Close();
        last.ChangeSendingStatus(true);
        // Saving the same Id again updates the row rather than adding one: the group then has no
        // unsent shift, and its last shift is closed.
        await repository.SaveAsync(last);
        Assert.Empty(await repository.GetAllUnporcessedAttendancesAsync(group));
        Assert.NotNull((await repository.GetLastAttendanceAsync(group))!.ClosedAt);
    }

    [Fact]
    public async Task Remove_network_deletes_its_points_roles_and_attendances_only()
    {
        var workPoints = Get<IWorkPointRepository>();
        var roles = Get<IEmployeeDataRepository>();
        var attendances = Get<IAttendanceRepository>();
        var leaving = TestData.WorkPoint();
        var staying = TestData.WorkPoint();
        foreach (var workPoint in new[] { leaving, staying })
        {
            await workPoints.SaveAsync(workPoint);
            await roles.SaveRoleAsync(Role.Create(Guid.NewGuid(), "Main", true, workPoint.NetworkId).Value);
            await attendances.SaveAsync(Attendance.Create(workPoint.TerminalGroupId, Guid.NewGuid(), Guid.NewGuid()).Value);
        }

        await Get<IDbCleanner>().RemoveNetwork(leaving.NetworkId);

        // The other network keeps its point, main role and shift; the removed network's role and
        // shifts are gone.
        Assert.Equal(staying.TerminalGroupId, Assert.Single(await workPoints.GetAllWorkPoints()).TerminalGroupId);
        Assert.Null(await roles.GetMainRoleByNetworkId(leaving.NetworkId));
        Assert.NotNull(await roles.GetMainRoleByNetworkId(staying.NetworkId));
        Assert.Null(await attendances.GetLastAttendanceAsync(leaving.TerminalGroupId));
        Assert.NotNull(await attendances.GetLastAttendanceAsync(staying.TerminalGroupId));
    }
}
