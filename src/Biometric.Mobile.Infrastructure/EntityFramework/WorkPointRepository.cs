using Biometric.Mobile.Core.Abstractions.Repository;
using Biometric.Mobile.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Mobile.Infrastructure.Persistence.EntityFramework;

/// <summary>
/// Репозиторий рабочих точек, реализующий интерфейс <see cref="IWorkPointRepository"/>.
/// </summary>
internal class WorkPointRepository(IDbContextFactory<AppDbContext> factory) : IWorkPointRepository
{
    /// <summary>
    /// Получает все рабочие точки.
    /// </summary>
    /// <param name="token">Токен отмены операции.</param>
    /// <returns>Перечисление всех <see cref="WorkPoint"/>.</returns>
    public async Task<IEnumerable<WorkPoint>> GetAllWorkPoints(CancellationToken token = default)
    {
        // Each call opens its own short-lived context, so entities returned here are detached from
        // any later save.
        using var db = await factory.CreateDbContextAsync();
        // The token is not passed to the query; the list is fully materialized before the context
        // is disposed.
        return db.WorkPoints
                 .AsNoTracking()
                 .ToList();
    }

    /// <summary>
    /// Получает рабочую точку по SSID сети.
    /// </summary>
    /// <param name="ssid">SSID разрешённой Wi-Fi сети.</param>
    /// <param name="token">Токен отмены операции.</param>
    /// <returns>Найденный <see cref="WorkPoint"/> или <c>null</c>.</returns>
    public async Task<WorkPoint?> GetWorkPointByNetworkSsid(string ssid, CancellationToken token = default)
    {
        // A fresh context per call; results never carry tracking state into SaveAsync.
        using var db = await factory.CreateDbContextAsync();

        // Returns the first match only, so if several work points share one SSID the chosen one is
        // undefined without an ordering.
        return db.WorkPoints
                 .AsNoTracking()
                 .FirstOrDefault(w => w.AllowedWifiSsid == ssid);
    }

    /// <inheritdoc/>
    public async Task<WorkPoint?> GetWorkPointTerminalGroupById(Guid terminalGroupId, CancellationToken token = default)
    {
        // Unlike the other reads this query is tracked, but the context is disposed on return, so
        // the entity comes back detached.
        using var db = await factory.CreateDbContextAsync();

        return db.WorkPoints
                 .FirstOrDefault(w => w.TerminalGroupId == terminalGroupId);
    }

    /// <summary>
    /// Сохраняет рабочую точку.
    /// </summary>
    /// <param name="workPoint">Экземпляр <see cref="WorkPoint"/> для сохранения.</param>
    /// <param name="token">Токен отмены операции.</param>
    /// <returns>Задача выполнения операции сохранения.</returns>
    public async Task SaveAsync(WorkPoint workPoint, CancellationToken token = default)
    {
        // The lookup and the write share one context so the found entity is tracked and SetValues
        // can mark its changed columns.
        using var context = await factory.CreateDbContextAsync();
        // TerminalGroupId is the WorkPoints primary key, so at most one row can match.
        var existing = await context.WorkPoints
                                    .FirstOrDefaultAsync(wp => wp.TerminalGroupId == workPoint.TerminalGroupId);

        // Upsert by key: an existing row has all its scalar values overwritten from workPoint,
        // otherwise a new row is inserted.
        if (existing is not null)
            context.Entry(existing).CurrentValues.SetValues(workPoint);
        else
            context.WorkPoints.Add(workPoint);

        await context.SaveChangesAsync();
    }
}
