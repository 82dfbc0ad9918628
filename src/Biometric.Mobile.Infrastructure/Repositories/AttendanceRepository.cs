/*
 * Reads and writes Attendance rows, each call opening and disposing its own context from the
 * injected factory, so no tracked entity outlives a call.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;

using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.Repositories;

internal class AttendanceRepository(IDbContextFactory<AppDbContext> contextFactory)
    : IAttendanceRepository
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory = contextFactory;

    public async Task<IEnumerable<Attendance>> GetAllUnporcessedAttendancesAsync(Guid terminalGroupId)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        // Returns the group's attendances not yet sent to the terminal, filtered after loading the
        // whole table; an empty list when none match.
        return context.Attendances.ToList().Where(a => a.TerminalGroupId == terminalGroupId && !a.IsSentToTerminal).ToList();
    }

    public async Task<Attendance?> GetLastAttendanceAsync(Guid terminalGroupId)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        // Newest OpenedAt wins; null when the group has no attendances.
        return context.Attendances.ToList().Where(a => a.TerminalGroupId == terminalGroupId).ToList().OrderByDescending(x => x.OpenedAt).FirstOrDefault();
    }

    public async Task SaveAsync(Attendance attendance)
    {
        using var context = await _contextFactory.CreateDbContextAsync();

        // An empty Id means a new record to insert; otherwise the stored row is overwritten from
        // the argument, and an Id with no stored row saves nothing.
        if (attendance.Id == Guid.Empty)
        {
            context.Attendances.Add(attendance);
        }
        else
        {
            var existing = context.Attendances.FirstOrDefault(a => a.Id == attendance.Id);
            if (existing is not null)
            {
                context.Entry(existing).CurrentValues.SetValues(attendance);
            }
        }

        await context.SaveChangesAsync();
    }
}
