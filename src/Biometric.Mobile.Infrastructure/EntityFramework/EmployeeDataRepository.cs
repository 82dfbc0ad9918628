/*
 * Reads and upserts roles, each call using its own short-lived context from the factory.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.EntityFramework;

internal class EmployeeDataRepository : IEmployeeDataRepository
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public EmployeeDataRepository(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }
    
    public async Task<Role?> GetMainRoleByNetworkId(Guid networkId)
    {
        using var context = await _factory.CreateDbContextAsync();
        // Read without tracking because the context is disposed right after; if several main roles
        // share the network, whichever row the database returns first is used, and null comes back
        // when there is none.
        return await context.Roles.AsNoTracking().FirstOrDefaultAsync(r => 
            r.IsMain && r.NetworkId == networkId);
    }

    public async Task SaveRoleAsync(Role role)
    {
        using var context = await _factory.CreateDbContextAsync();
        var existingRole = await context.Roles
            .FirstOrDefaultAsync(r => r.Id == role.Id);
        // Insert when no row has this Id; otherwise copy the incoming values onto the tracked row
        // so only changed columns are updated.
        if(existingRole == null)
        {
            context.Roles.Add(role);
        }
        else
        {
            context.Entry(existingRole).CurrentValues.SetValues(role);
        }
        await context.SaveChangesAsync();
    }
}
