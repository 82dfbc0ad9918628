/*
 * Builds an AppDbContext for EF Core design-time tools such as migrations, pointing SQLite at a
 * file in local application data; the args are ignored.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Mobile.Infrastructure.Persistence;

public class AppDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
{
    public AppDbContext CreateDbContext(string[] args)
    {
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // The same path results on every call for a given user.
        var dbFilePath = Path.Combine(localAppData, "app.db");

        var optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();

        optionsBuilder.UseSqlite($"Filename={dbFilePath}");

        return new AppDbContext(optionsBuilder.Options);
    }
}
