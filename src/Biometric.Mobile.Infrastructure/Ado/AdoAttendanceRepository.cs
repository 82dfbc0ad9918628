/*
 * Stores and reads attendance records in the SQLite Attendances table. Each call takes its own
 * connection from the injected factory and disposes it in a finally block, so the connection is
 * closed even when a command throws. Ids are written and matched as Guid strings, times as
 * invariant round-trip text, and the sent flag as a boolean column. SaveAsync acts as an upsert
 * keyed on Id. Both queries pass their rows through ReadAttendancesFromDb, which turns each row
 * into an AttendanceEntity and skips rows it cannot parse.
 */
using System.Globalization;
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.Infrastructure.Persistence.Ado;

internal class AdoAttendanceRepository : IAttendanceRepository {

	private readonly ILogger<AdoAttendanceRepository> _logger;
	private readonly IDbConnectionFactory _factory;

	public AdoAttendanceRepository(ILogger<AdoAttendanceRepository> logger, IDbConnectionFactory factory) {

		_logger = logger;
		_factory = factory;

	}

	/// <summary>
	/// Returns the group's attendances whose IsSentToTerminal is false; a group with no such rows
	/// yields an empty list, not null.
	/// </summary>
	public async Task<IEnumerable<Attendance>> GetAllUnporcessedAttendancesAsync(Guid terminalGroupId, CancellationToken token = default) {

		SqliteConnection connection = _factory.GetConnection();

		try {

			await connection.OpenAsync(token);

			var command = new SqliteCommand(
				"""
                SELECT
                    Id,
                    EmployeeId,
                    RoleId,
                    TerminalGroupId,
                    OpenedAt,
                    ClosedAt,
                    IsSentToTerminal
                FROM 
                    Attendances
                WHERE
                    TerminalGroupId=@terminalGroupId AND NOT IsSentToTerminal;
                """, connection);
			// The Guid is bound in its default string form, the same form AddAttendanceParameters
			// writes, so the text comparison in the WHERE clause matches stored rows.
			command.Parameters.AddWithValue("@terminalGroupId", terminalGroupId.ToString());

			_logger.LogTrace("Trying to execute command {command}", command.CommandText);
			using var reader = await command.ExecuteReaderAsync();
			// The using declaration disposes the reader before the finally block disposes the
			// connection.
			return await ReadAttendancesFromDb(reader, token);

		}
		finally {

			connection.Dispose();

		}


	}

	/// <summary>
	/// Loads every attendance of the group and picks the latest in memory: for rows opened at 08:00
	/// and 12:00 the 12:00 one is returned, and null comes back when the group has none.
	/// DateTimeOffset ordering compares instants, so rows written with different offsets still sort
	/// by real time.
	/// </summary>
	public async Task<Attendance?> GetLastAttendanceAsync(Guid terminalGroupId, CancellationToken token = default) {

		SqliteConnection connection = _factory.GetConnection();

		try {

			await connection.OpenAsync(token);

			var command = new SqliteCommand(
				"""
                SELECT
                    Id,
                    EmployeeId,
                    RoleId,
                    TerminalGroupId,
                    OpenedAt,
                    ClosedAt,
                    IsSentToTerminal
                FROM 
                    Attendances
                WHERE 
                    TerminalGroupId=@terminalGroupId;
                """, connection);
			command.Parameters.AddWithValue("@terminalGroupId", terminalGroupId.ToString());

			_logger.LogTrace("Trying to execute command {command}", command.CommandText);
			using var reader = await command.ExecuteReaderAsync();

			return (await ReadAttendancesFromDb(reader, token))
				.OrderByDescending(x => x.OpenedAt)
				.FirstOrDefault();

		}
		finally {

			connection.Dispose();

		}

	}

	/// <summary>
	/// Upserts by Id. A lookup on Id decides between UPDATE and INSERT, and either statement must
	/// report exactly one affected row or the method throws with the command text.
	/// </summary>
	public async Task SaveAsync(Attendance attendance, CancellationToken token = default) {

		SqliteConnection connection = _factory.GetConnection();

		try {

			await connection.OpenAsync();

			var command = new SqliteCommand(
				"SELECT * FROM Attendances WHERE Id=@id", connection);
			command.Parameters.AddWithValue("@id", attendance.Id.ToString());

			_logger.LogTrace("Trying to execute command {command}", command.CommandText);
			using var reader = command.ExecuteReader();

			if (reader.HasRows) {

				command = new SqliteCommand(
					"""
                    UPDATE Attendances
                    SET 
                        EmployeeId=@employeeId,
                        RoleId=@roleId,
                        TerminalGroupId=@terminalGroupId,
                        OpenedAt=@openedAt,
                        ClosedAt=@closedAt,
                        IsSentToTerminal=@isSentToTerminal
                    WHERE 
                        Id=@id
                    """, connection);
				AddAttendanceParameters(command, attendance);

				_logger.LogTrace("Trying to execute command {command}", command.CommandText);
				var t = command.ExecuteNonQuery();
				_logger.LogTrace("Rows {number} affected", t);

				if (t != 1) {

					throw new Exception("Failed to execute command " + command.CommandText);

				}

			}
			else {

				command = new SqliteCommand(
					"""
                    INSERT INTO Attendances (
                        Id,
                        EmployeeId,
                        RoleId,
                        TerminalGroupId,
                        OpenedAt,
                        ClosedAt,
                        IsSentToTerminal) 
                    VALUES (
                        @id, 
                        @employeeId, 
                        @roleId, 
                        @terminalGroupId, 
                        @openedAt, 
                        @closedAt, 
                        @isSentToTerminal)
                    """, connection);
				AddAttendanceParameters(command, attendance);

				_logger.LogTrace("Trying to execute command {command}", command.CommandText);
				var t = command.ExecuteNonQuery();
				_logger.LogTrace("Rows {number} affected", t);

				if (t != 1) {

					throw new Exception("Failed to execute command " + command.CommandText);

				}

			}

		}
		finally {

			connection.Dispose();

		}
	}

	/// <summary>
	/// Binds all seven parameters used by both the UPDATE and the INSERT statement, so the two
	/// share one mapping from Attendance to columns.
	/// </summary>
	private static void AddAttendanceParameters(SqliteCommand command, Attendance attendance) {

		command.Parameters.AddWithValue("@id", attendance.Id.ToString());
		command.Parameters.AddWithValue("@employeeId", attendance.EmployeeId.ToString());
		command.Parameters.AddWithValue("@roleId", attendance.RoleId.ToString());
		command.Parameters.AddWithValue("@terminalGroupId", attendance.TerminalGroupId.ToString());
		// Times are written in the round-trip format with the invariant culture, so they keep their
		// ticks and read back the same whatever the device culture.
		command.Parameters.AddWithValue("@openedAt", attendance.OpenedAt.ToString("O", CultureInfo.InvariantCulture));
		// An open attendance stores an empty ClosedAt, which TryParse in ReadAttendancesFromDb
		// rejects, so it reads back as null.
		command.Parameters.AddWithValue("@closedAt", attendance.ClosedAt?.ToString("O", CultureInfo.InvariantCulture) ?? string.Empty);
		// Microsoft.Data.Sqlite stores the bool as the integer 0 or 1, which both the NOT
		// IsSentToTerminal filter and GetBoolean read back.
		command.Parameters.AddWithValue("@isSentToTerminal", attendance.IsSentToTerminal);

	}

	/// <summary>
	/// Column ordinals are looked up once by name, so the SELECT column order does not matter, only
	/// that every named column is present.
	/// </summary>
	private async Task<IEnumerable<Attendance>> ReadAttendancesFromDb(SqliteDataReader reader, CancellationToken token = default) {

		int oId = reader.GetOrdinal("Id");
		int oEmployeeId = reader.GetOrdinal("EmployeeId");
		int oRoleId = reader.GetOrdinal("RoleId");
		int oTerminalGroupId = reader.GetOrdinal("TerminalGroupId");
		int oClosedAt = reader.GetOrdinal("ClosedAt");
		int oOpenedAt = reader.GetOrdinal("OpenedAt");
		int oIsSentToTerminal = reader.GetOrdinal("IsSentToTerminal");

		List<Attendance> attendances = new();

		while (await reader.ReadAsync()) {

			// Cancellation is checked once per row, so a cancelled token makes the loop throw at
			// the next row read.
			token.ThrowIfCancellationRequested();

			try {

				Guid id = Guid.Parse(reader.GetString(oId));
				Guid employeeId = Guid.Parse(reader.GetString(oEmployeeId));
				Guid roleId = Guid.Parse(reader.GetString(oRoleId));
				Guid terminalGroupId = Guid.Parse(reader.GetString(oTerminalGroupId));
				DateTimeOffset? closedAt = DateTimeOffset.TryParse(reader.GetString(oClosedAt), CultureInfo.InvariantCulture, DateTimeStyles.None, out var closedAtResult) ? closedAtResult : null;
				DateTimeOffset openedAt = DateTimeOffset.Parse(reader.GetString(oOpenedAt), CultureInfo.InvariantCulture);
				bool isSentToTerminal = reader.GetBoolean(oIsSentToTerminal);

				Attendance attendance = new AttendanceEntity(
					id,
					terminalGroupId,
					employeeId,
					roleId,
					openedAt,
					closedAt,
					isSentToTerminal);

				_logger.LogTrace("Entity created {role}", attendance);
				attendances.Add(attendance);

			}
			catch (Exception ex) {
				// A row with a malformed Guid or OpenedAt is logged and dropped, so callers can
				// receive fewer attendances than the table holds for the group.
				_logger.LogWarning(ex, "Failed to create entity");
				continue;
			}



		}

		_logger.LogTrace("Total attendances received from db {count}", attendances.Count());
		return attendances;


	}

}

/// <summary>
/// Rebuilds an Attendance with its stored Id, times and flag; the assignments after the base call
/// make the row's values the ones the object carries.
/// </summary>
internal class AttendanceEntity : Attendance {
	public AttendanceEntity(Guid id,
		Guid terminalGroupId,
		Guid employeeId,
		Guid roleId,
		DateTimeOffset openedAt,
		DateTimeOffset? closedAt,
		bool isSentToTerminal)
		: base(terminalGroupId, employeeId, roleId) {

		Id = id;
		TerminalGroupId = terminalGroupId;
		EmployeeId = employeeId;
		RoleId = roleId;
		OpenedAt = openedAt;
		ClosedAt = closedAt;
		IsSentToTerminal = isSentToTerminal;
	}
}
