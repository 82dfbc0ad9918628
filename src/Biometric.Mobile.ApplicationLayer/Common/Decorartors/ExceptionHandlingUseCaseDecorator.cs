/*
 * Wraps any use case so each call is logged and no exception escapes. A thrown exception,
 * cancellation included, becomes a failed Result carrying its message. Returned results pass
 * through unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Biometric.Mobile.ApplicationLayer.Abstractions;
using CSharpFunctionalExtensions;
using Microsoft.Extensions.Logging;

namespace Biometric.Mobile.ApplicationLayer.Common.Decorartors;

public sealed class ExceptionHandlingUseCaseDecorator<TRequest, TResult> : IUseCase<TRequest, TResult>
{
    private readonly IUseCase<TRequest, TResult> _useCase;
    private readonly ILogger _logger;

    public ExceptionHandlingUseCaseDecorator(IUseCase<TRequest, TResult> useCase, ILoggerFactory loggerFactory)
    {
        _useCase = useCase;
        // The log category is the wrapped use case's runtime type, so entries group under the
        // concrete use case.
        _logger = loggerFactory.CreateLogger(useCase.GetType());
    }

    public async Task<Result<TResult>> ExecuteAsync(TRequest request, CancellationToken cancellation = default)
    {
        try
        {
            _logger.LogInformation("Trying to execute {name} use case", _useCase.GetType().Name);
            var result = await _useCase.ExecuteAsync(request, cancellation);
            if(result.IsSuccess)
                _logger.LogInformation("Use case {name} executed successfully", _useCase.GetType().Name);
            else
            _logger
                    .LogWarning("Use case {name} returned failure result, details: {message}", _useCase.GetType().Name,
                    result.Error);
            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Use case {name} failed", _useCase.GetType().Name);
            // The caller gets only the message; the stack trace goes to the log above.
            return Result.Failure<TResult>(e.Message);
        }


    }
}
