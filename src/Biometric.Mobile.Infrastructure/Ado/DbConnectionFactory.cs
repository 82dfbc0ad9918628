/*
 * Gives each caller a new, unopened SqliteConnection built from the stored string, which the
 * caller opens and disposes.
 */
using Microsoft.Data.Sqlite;

namespace Biometric.Mobile.Infrastructure.Persistence.Ado;

public class DbConnectionFactory : IDbConnectionFactory
{
    private readonly string _path;
    public DbConnectionFactory(string path) => _path = path;

    public SqliteConnection GetConnection() => new(_path);
}
