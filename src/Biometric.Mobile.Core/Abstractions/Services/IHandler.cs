namespace Biometric.Mobile.Core.Abstractions.Services;

/// <summary>
/// Subscribes to other services' events when initialized at start.
/// </summary>
public interface IHandler
{
    Task Initialize(CancellationToken cancellation);
}
