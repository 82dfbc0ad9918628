/*
 * Common contract for application use cases: take a request and asynchronously return a Result,
 * with optional cancellation.
 */
using System.Threading.Tasks;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.ApplicationLayer.Abstractions;

public interface IUseCase<in TRequest, TResponse>
{

	Task<Result<TResponse>> ExecuteAsync(TRequest request, CancellationToken cancellation = default);
}
