/*
 * Brings the database schema up to date as a startup step, doing the work synchronously and then
 * returning an already completed task.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.EntityFramework;

internal class MigrateDbOnStartup : IStartupService
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public int Priority => 100;

    public MigrateDbOnStartup(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }
    
    public Task ExecuteAsync()
    {
        using var db = _factory.CreateDbContext();
        // Creates the database if it is absent and applies any migrations not yet recorded, so the
        // repositories find their tables.
        db.Database.Migrate();
        return Task.CompletedTask;
    }
}
