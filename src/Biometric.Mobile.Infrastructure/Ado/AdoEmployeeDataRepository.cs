/*
 * Reads and writes roles in the SQLite Roles table, using one connection per call from the factory
 * and disposing it in a finally block. Ids and network ids are stored as Guid strings and IsMain
 * as a boolean column. SaveRoleAsync upserts by Id. GetMainRoleByNetworkId reads through
 * ReadRolesFromDb, which builds each role with Role.Create.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.Infrastructure.Persistence.Ado;

internal class AdoEmployeeDataRepository : IEmployeeDataRepository {

	private readonly ILogger<AdoAttendanceRepository> _logger;
	private readonly IDbConnectionFactory _factory;

	public AdoEmployeeDataRepository(ILogger<AdoAttendanceRepository> logger, IDbConnectionFactory factory) {

		_logger = logger;
		_factory = factory;

	}

	/// <summary>
	/// Returns the first main role found for the network, or null when there is none. If several
	/// rows have IsMain set, SQLite decides which comes first, since the query has no ORDER BY.
	/// </summary>
	public async Task<Role?> GetMainRoleByNetworkId(Guid networkId) {
		SqliteConnection connection = _factory.GetConnection();

		try {

			await connection.OpenAsync();

			var command = new SqliteCommand(
				"""
                SELECT
                    Id,
                    Name,
                    IsMain,
                    NetworkId
                FROM Roles
                WHERE IsMain AND NetworkId=@networkId;
                """, connection);
			command.Parameters.AddWithValue("@networkId", networkId.ToString());

			using var reader = await command.ExecuteReaderAsync();
			return (await ReadRolesFromDb(reader)).FirstOrDefault();

		}
		finally {

			connection.Dispose();

		}
	}

	/// <summary>
	/// Looks up the Id first and runs UPDATE when a row exists and INSERT otherwise; either
	/// statement must affect exactly one row or the method throws.
	/// </summary>
	public async Task SaveRoleAsync(Role role) {

		SqliteConnection connection = _factory.GetConnection();

		try {

			await connection.OpenAsync();

			var command = new SqliteCommand(
				"SELECT * FROM Roles WHERE Id=@id", connection);
			command.Parameters.AddWithValue("@id", role.Id.ToString());

			_logger.LogTrace("Trying to execute command {command}", command.CommandText);
			using var reader = command.ExecuteReader();

			if (reader.HasRows) {

				command = new SqliteCommand(
					"""
                    UPDATE Roles
                    SET 
                        Name=@name,
                        IsMain=@isMain,
                        NetworkId=@networkId
                    WHERE
                        Id=@id
                    """, connection);
				AddRoleParameters(command, role);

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
                    INSERT INTO Roles (
                        Id, 
                        Name, 
                        IsMain, 
                        NetworkId) 
                    VALUES (
                        @id, 
                        @name, 
                        @isMain, 
                        @networkId);
                    """, connection);
				AddRoleParameters(command, role);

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
	/// Supplies the four parameters shared by the UPDATE and INSERT statements, with Guids written
	/// in the same string form the queries match against.
	/// </summary>
	private static void AddRoleParameters(SqliteCommand command, Role role) {

		command.Parameters.AddWithValue("@id", role.Id.ToString());
		// A null Name is stored as an empty string, so GetString in ReadRolesFromDb meets text
		// rather than a null column.
		command.Parameters.AddWithValue("@name", role.Name ?? string.Empty);
		command.Parameters.AddWithValue("@isMain", role.IsMain);
		command.Parameters.AddWithValue("@networkId", role.NetworkId.ToString());

	}

	/// <summary>
	/// Unlike the attendance reader, this one does not catch parse errors: a malformed Guid throws
	/// out of the method, while a role that Role.Create rejects is logged and skipped.
	/// </summary>
	private async Task<IEnumerable<Role>> ReadRolesFromDb(SqliteDataReader reader, CancellationToken token = default) {

		int oId = reader.GetOrdinal("Id");
		int oName = reader.GetOrdinal("Name");
		int oIsMain = reader.GetOrdinal("IsMain");
		int oNetworkId = reader.GetOrdinal("NetworkId");
		
		List<Role> roles = new();

		while (await reader.ReadAsync()) {

			// Checked once per row, so a cancelled token stops the read at the next row with an
			// exception.
			token.ThrowIfCancellationRequested();

			Guid id = Guid.Parse(reader.GetString(oId));
			bool isMain = reader.GetBoolean(oIsMain);
			string name = reader.GetString(oName);
			Guid networkId = Guid.Parse(reader.GetString(oNetworkId));

			var role = Role.Create(id, name, isMain, networkId);

			if (!role.IsSuccess) {
				_logger.LogWarning("Failed to create role, details {details}", role.Error);
				continue;
			}

			_logger.LogTrace("Role created {role}", role.Value);
			roles.Add(role.Value);

		}

		_logger.LogTrace("Total roles received from db {count}", roles.Count());

		return roles;

	}

}
