using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Mobile.ApplicationLayer.Common;

/// <summary>
/// Auto-reset event where any number of Set calls before a wait wake exactly one waiter. The
/// semaphore max of 1 plus the flag keep Release from throwing SemaphoreFullException.
/// </summary>
public sealed class CoalescingAsyncAutoResetEvent
{
    private readonly SemaphoreSlim _sem = new SemaphoreSlim(0, 1);
    private int _signaled; // 0/1

    public void Set()
    {
        // Убираем множественные Release: берём "слот" атомарно
        if (Interlocked.Exchange(ref _signaled, 1) == 0)
        {
            _sem.Release(); // releases ровно один waiter'у
        }
    }

    public async Task WaitAsync(CancellationToken ct = default)
    {
        // The flag is reset after the wake, so a Set that lands between the wake and the reset is
        // absorbed rather than queued.
        await _sem.WaitAsync(ct).ConfigureAwait(false);
        // сбрасываем "слот", чтобы следующие Set() могли снова освободить
        Volatile.Write(ref _signaled, 0);
    }
}
