/*
 * Empties the WorkPoints, Attendances and Roles tables through one fresh context, committing all
 * deletes in a single save.
 */
using Biometric.Mobile.Core.Abstractions.Repository;

using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.Repositories;

internal class DbCleanner(IDbContextFactory<AppDbContext> factory) : IDbCleanner
{
    private readonly IDbContextFactory<AppDbContext> _factory = factory;
    public async Task CleanAllTables()
    {
        using var context = await _factory.CreateDbContextAsync();

        // RemoveRange enumerates each set, loading every row so it can be marked deleted.
        context.WorkPoints.RemoveRange(context.WorkPoints);
        context.Attendances.RemoveRange(context.Attendances);
        context.Roles.RemoveRange(context.Roles); 

        await context.SaveChangesAsync();
    }
}
