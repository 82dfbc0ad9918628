/*
 * Startup step that initializes each registered IHandler in turn, awaiting each one before the
 * next. An exception from one handler is logged with its type name, and the loop continues with
 * the remaining handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Biometric.Mobile.Core.Abstractions.Services;

using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Startup;

/// <summary>
/// Сервис инициализирует обработчиков других сервисов, например таких как <see cref="IHandler"/>
/// </summary>
internal class InitializeHandlers : IStartupService
{
    private readonly ILogger<InitializeHandlers> _logger;
    private readonly IEnumerable<IHandler> _handlers;
    /// <summary>
    /// Every handler receives the token of this one source, which belongs to this instance.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    public int Priority => 10;

    public InitializeHandlers(
        ILogger<InitializeHandlers> logger,
        IEnumerable<IHandler> handlers)
    {
        _logger = logger;
        _handlers = handlers;
    }

    public async Task ExecuteAsync()
    {
        foreach (var handler in _handlers)
        {
            try
            {
                await handler.Initialize(_cancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to initialize handler {name}", handler.GetType().Name);
            }
        }
    }
}
