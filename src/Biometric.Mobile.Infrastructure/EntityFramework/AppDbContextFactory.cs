/*
 * Builds a context for design-time tooling such as migrations, pointing it at a SQLite file named
 * app.db in the local application data folder; the args passed in are ignored.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace Biometric.Mobile.Infrastructure.Persistence.EntityFramework;

public class AppDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    public AppDbContext CreateDbContext(string[] args)
    {
        var appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        var dbPath = Path.Combine(appDataDir, "app.db");
        
        var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();
        optionsBuilder.UseSqlite($"Filename={dbPath}");

        return new AppDbContext(optionsBuilder.Options);
    }
}
