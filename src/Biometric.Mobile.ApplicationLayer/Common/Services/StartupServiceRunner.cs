/*
 * Runs every registered IStartupService once, one at a time, from highest Priority to lowest. Each
 * service is awaited before the next starts, and a failure is logged without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Biometric.Mobile.Core.Abstractions.Services;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Common.Services;

public class StartupServiceRunner : IStartupServiceRunner
{
	private readonly ILogger<StartupServiceRunner> _logger;
	private readonly IEnumerable<IStartupService> _services;

	public StartupServiceRunner(ILogger<StartupServiceRunner> logger, IEnumerable<IStartupService> services)
	{
		_logger = logger;
		_services = services;
	}

	public async Task Run()
	{
		// This sort is stable, so equal priorities keep registration order; 10, 5a, 5b run in that
		// order.
		var services = _services.OrderByDescending(x => x.Priority);
		foreach (var service in services)
		{
			try
			{
				await service.ExecuteAsync();
				_logger.LogInformation("Startup service {name} executed", service.GetType().Name);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Failed to execute startup service {name}", service.GetType().Name);
			}
		}
	}
}
