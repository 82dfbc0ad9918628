/*
 * Hands out a SqliteConnection for the ADO.NET persistence code.
 */
using Microsoft.Data.Sqlite;

namespace Biometric.Mobile.Infrastructure.Persistence.Ado;

public interface IDbConnectionFactory
{
    SqliteConnection GetConnection();
}
