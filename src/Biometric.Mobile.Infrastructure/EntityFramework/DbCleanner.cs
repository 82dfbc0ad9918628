/*
 * Deletes stored data, each call through its own context: either every work point, attendance and
 * role, or only the work points of one network together with the attendances of their terminal
 * groups. Deletions are marked on the context and committed together by one SaveChangesAsync at
 * the end.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.EntityFramework;

internal class DbCleanner : IDbCleanner
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public DbCleanner(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task CleanAllTables()
    {
        using var context = await _factory.CreateDbContextAsync();

        // RemoveRange enumerates each table to mark its rows deleted; nothing leaves the database
        // until the save below.
        context.WorkPoints.RemoveRange(context.WorkPoints);
        context.Attendances.RemoveRange(context.Attendances);
        context.Roles.RemoveRange(context.Roles);

        await context.SaveChangesAsync();
    }

    public async Task RemoveNetwork(Guid networkId)
    {
        using var context = await _factory.CreateDbContextAsync();

        // Сначала поинты, чтобы получить TerminalGroupIds для удаления посещений
        var workPointsToRemove = context.WorkPoints.ToList()
            .Where(w => w.NetworkId == networkId)
            .ToList();

        // Roles with this NetworkId are not touched; only work points and the attendances of their
        // groups are removed.
        var terminalGroupIds = workPointsToRemove
            .Select(w => w.TerminalGroupId)
            .ToList();

        context.WorkPoints.RemoveRange(workPointsToRemove);

        // Удаляем посещения по TerminalGroupId
        var attendancesToRemove = context.Attendances.ToList()
            .Where(a => terminalGroupIds.Contains(a.TerminalGroupId))
            .ToList();

        context.Attendances.RemoveRange(attendancesToRemove);

        await context.SaveChangesAsync();
    }
}
