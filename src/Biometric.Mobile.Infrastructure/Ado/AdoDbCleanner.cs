/*
 * Deletes stored data from the WorkPoints, Roles and Attendances tables, either every row or only
 * the rows tied to one network. Each call opens its own connection from the factory and disposes
 * it in a finally block. The three deletes run as separate statements with no transaction, so if
 * one throws, the deletes that already ran stay done.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.Infrastructure.Persistence.Ado;

internal class AdoDbCleanner : IDbCleanner {

	private readonly ILogger<AdoDbCleanner> _logger;
	private readonly IDbConnectionFactory _factory;

	public AdoDbCleanner(ILogger<AdoDbCleanner> logger, IDbConnectionFactory factory) {

		_logger = logger;
		_factory = factory;

	}

	/// <summary>
	/// The delete commands are created in one order but run as WorkPoints, Roles, then Attendances.
	/// </summary>
	public async Task CleanAllTables() {

		SqliteConnection connection = _factory.GetConnection();

		try {

			await connection.OpenAsync();

			var workpointsCommand = new SqliteCommand("DELETE FROM WorkPoints", connection);
			var attendancessCommand = new SqliteCommand("DELETE FROM Attendances", connection);
			var rolesCommand = new SqliteCommand("DELETE FROM Roles", connection);

			_logger.LogTrace("Trying to execute command {command}", workpointsCommand.CommandText);
			var t = workpointsCommand.ExecuteNonQuery();
			_logger.LogTrace("Rows {number} deleted", t);

			_logger.LogTrace("Trying to execute command {command}", rolesCommand.CommandText);
			t = rolesCommand.ExecuteNonQuery();
			_logger.LogTrace("Rows {number} deleted", t);

			_logger.LogTrace("Trying to execute command {command}", attendancessCommand.CommandText);
			t = attendancessCommand.ExecuteNonQuery();
			_logger.LogTrace("Rows {number} deleted", t);

		}
		finally {

			connection.Dispose();

		}

	}

	/// <summary>
	/// Attendances carry no network id, so their terminal group ids are first read from WorkPoints.
	/// This read must run before the WorkPoints delete, or no ids would be found and no attendances
	/// would be removed.
	/// </summary>
	public async Task RemoveNetwork(Guid networkId) {

		SqliteConnection connection = _factory.GetConnection();

		try {

			await connection.OpenAsync();

			var command = new SqliteCommand(
				"""
                SELECT
                    TerminalGroupId
                FROM WorkPoints
                WHERE NetworkId=@networkId;
                """, connection);
			command.Parameters.AddWithValue("@networkId", networkId.ToString());

			_logger.LogTrace("Trying to execute command {command}", command.CommandText);
			var cmdInClause = new List<string>();
			var terminalGroupIds = new List<string>();
			// The using block closes the reader before the deletes run on the same connection.
			using (var reader = command.ExecuteReader()) {

				int oId = reader.GetOrdinal("TerminalGroupId");

				while (reader.Read()) {

					string id = reader.GetString(oId);
					// Builds one numbered placeholder per id, so two work points give IN (@p0,
					// @p1) bound to their two terminal group ids; a terminal group shared by
					// several work points just repeats a value.
					cmdInClause.Add("@p" + cmdInClause.Count);
					terminalGroupIds.Add(id);

				}

			}
			string stringCmdIn = string.Join(", ", cmdInClause);

			var commandDeleteWorkpoints = new SqliteCommand("DELETE FROM WorkPoints WHERE NetworkId=@networkId", connection);
			commandDeleteWorkpoints.Parameters.AddWithValue("@networkId", networkId.ToString());
			var commandDeleteAttendances = new SqliteCommand("DELETE FROM Attendances WHERE TerminalGroupId IN (" + stringCmdIn + ")", connection);
			for (int i = 0; i < terminalGroupIds.Count; i++) {
				commandDeleteAttendances.Parameters.AddWithValue(cmdInClause[i], terminalGroupIds[i]);
			}
			var commandDeleteRoles = new SqliteCommand("DELETE FROM Roles WHERE NetworkId=@networkId", connection);
			commandDeleteRoles.Parameters.AddWithValue("@networkId", networkId.ToString());

			_logger.LogTrace("Trying to execute command {command}", commandDeleteWorkpoints.CommandText);
			var t = commandDeleteWorkpoints.ExecuteNonQuery();
			_logger.LogTrace("Rows {number} deleted", t);

			_logger.LogTrace("Trying to execute command {command}", commandDeleteRoles.CommandText);
			t = commandDeleteRoles.ExecuteNonQuery();
			_logger.LogTrace("Rows {number} deleted", t);

			_logger.LogTrace("Trying to execute command {command}", commandDeleteAttendances.CommandText);
			t = commandDeleteAttendances.ExecuteNonQuery();
			_logger.LogTrace("Rows {number} deleted", t);

		}
		finally {

			connection.Dispose();

		}

	}

}
