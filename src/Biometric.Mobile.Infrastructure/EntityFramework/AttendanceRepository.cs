/*
 * Reads and writes attendance records, opening a new context from the factory for every call so no
 * tracked entities are kept between calls. The two queries load the whole Attendances table into
 * memory and then filter and sort there.
 */
using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.EntityFramework;

internal class AttendanceRepository : IAttendanceRepository
{
    private readonly IDbContextFactory<AppDbContext> _contextFactory;

    public AttendanceRepository(IDbContextFactory<AppDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task<IEnumerable<Attendance>> GetAllUnporcessedAttendancesAsync(
        Guid terminalGroupId, CancellationToken token = default)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        // Result holds the group's attendances not yet flagged as sent to the terminal, and is an
        // empty list when there are none.
        return context.Attendances.ToList()
            .Where(a => a.TerminalGroupId == terminalGroupId && !a.IsSentToTerminal)
            .ToList();
    }

    public async Task<Attendance?> GetLastAttendanceAsync(Guid terminalGroupId, CancellationToken token = default)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        // The attendance with the latest OpenedAt wins; null when the group has no attendances at
        // all.
        return context.Attendances.ToList()
            .Where(a => a.TerminalGroupId == terminalGroupId)
            .OrderByDescending(x => x.OpenedAt)
            .FirstOrDefault();
    }

    public async Task SaveAsync(Attendance attendance, CancellationToken token = default)
    {
        using var context = await _contextFactory.CreateDbContextAsync();

        // An empty Id marks a new record, which is inserted; otherwise the stored row with that Id
        // has the incoming values copied onto it, and when no row has that Id nothing is written.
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
