/*
 * Looks up and upserts WorkPoint rows, which are keyed by terminal group id, with each call using
 * its own context from the injected factory.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;

using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.Repositories;

internal class WorkPointRepository(IDbContextFactory<AppDbContext> factory) : IWorkPointRepository
{
    private readonly IDbContextFactory<AppDbContext> _factory = factory;
    public async Task<IEnumerable<WorkPoint>> GetAllWorkPoints()
    {
        using var context = await _factory.CreateDbContextAsync();
        return context.WorkPoints.AsNoTracking().ToList();
    }

    public async Task<WorkPoint?> GetWorkPointByNetworkSsid(string ssid)
    {
        using var context = await _factory.CreateDbContextAsync();
        // Matches the SSID exactly; if several work points share an SSID, whichever row the query
        // yields first is returned, or null when none match.
        return context.WorkPoints.AsNoTracking().FirstOrDefault(w => w.AllowedWifiSsid == ssid);
    }

    public async Task<WorkPoint?> GetWorkPointTerminalGroupById(Guid terminalGroupId)
    {
        using var context = await _factory.CreateDbContextAsync();
        return context.WorkPoints.FirstOrDefault(w => w.TerminalGroupId == terminalGroupId);
    }

    public async Task SaveAsync(WorkPoint workPoint)
    {
        using var context = await this._factory.CreateDbContextAsync();
        // Upsert by key: a stored row with the same TerminalGroupId gets every property
        // overwritten from workPoint; otherwise workPoint is inserted as a new row.
        var existingWorkPoint = await context.WorkPoints.FirstOrDefaultAsync(wp => wp.TerminalGroupId == workPoint.TerminalGroupId);
        if (existingWorkPoint is not null)
        {
            context.Entry(existingWorkPoint).CurrentValues.SetValues(workPoint);
        }
        else
        {
            context.WorkPoints.Add(workPoint);
        }
        await context.SaveChangesAsync();
    }
}
