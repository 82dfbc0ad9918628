/*
 * Starts, suspends, resumes and disposes every registered IBackgroundService as a group. All
 * services share one CancellationTokenSource. Run launches each service's ExecuteAsync without
 * awaiting it and keeps the returned tasks; Stop cancels the shared token and then waits for those
 * tasks. A failure in one service is logged and skipped, so the others still run, suspend, resume
 * or dispose.
 */
using Biometric.Mobile.Core.Abstractions.Services;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Common.Services;


public class BackgroundServiceRunner : IBackgroundServiceRunner, IAsyncDisposable
{
	private readonly ILogger<BackgroundServiceRunner> _logger;
	private readonly IEnumerable<IBackgroundService> _backgroundServices;
	private readonly CancellationTokenSource _cancelationTokenSource;
	private readonly List<Task> _workers = new List<Task>();

	public BackgroundServiceRunner(ILogger<BackgroundServiceRunner> logger, IEnumerable<IBackgroundService> backgroundServices)
	{
		_logger = logger;
		_backgroundServices = backgroundServices;
		_cancelationTokenSource = new CancellationTokenSource();
	}

	public Task Run()
	{
		foreach (var backgroundService in _backgroundServices)
		{
			try
			{
				// Not awaited: the catch below sees only exceptions thrown before ExecuteAsync
				// returns its task. Later faults stay in the task and surface when Stop awaits it.
				var worker =  backgroundService.ExecuteAsync(_cancelationTokenSource.Token);
				// Resume follows the start, so each launched service is also put in the resumed
				// state.
				backgroundService.Resume();
				_workers.Add(worker);
				_logger.LogInformation("Background service {name} started", backgroundService.GetType().Name);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to run background service {name}", backgroundService.GetType().Name);
			}
		}

		return Task.CompletedTask;
	}

	public async  Task Stop()
	{
		_cancelationTokenSource.Cancel();
		// Waits for every worker that Run collected; if any worker faulted, this await throws.
		await Task.WhenAll(_workers);
		_cancelationTokenSource?.Dispose();
	}

	public void SuspendAll()
	{
		foreach (var backgroundService in _backgroundServices)
		{
			try
			{
				backgroundService.Suspend();
				_logger.LogInformation("Background service {name} suspended", backgroundService.GetType().Name);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to suspend background service {name}", backgroundService.GetType().Name);
			}
		}
	}

	public void ResumeAll()
	{
		foreach (var backgroundService in _backgroundServices)
		{
			try
			{
				backgroundService.Resume();
				_logger.LogInformation("Background service {name} resumed", backgroundService.GetType().Name);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to resume background service {name}", backgroundService.GetType().Name);
			}
		}
	}

	public async ValueTask DisposeAsync()
	{
		foreach (var backgroundService in _backgroundServices)
		{
			try
			{
				// Awaited, so a dispose that fails asynchronously is caught and logged here too.
				await backgroundService.DisposeAsync();
				_logger.LogInformation("Background service {name} disposed", backgroundService.GetType().Name);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to dispose background service {name}", backgroundService.GetType().Name);
			}
		}
	}
}
