namespace Biometric.Mobile.Core.Abstractions.Services;

/// <summary>
/// A step run once at start; higher Priority runs first.
/// </summary>
public interface IStartupService
{
    int Priority { get; }

    Task ExecuteAsync();
}

public interface IStartupServiceRunner
{
    Task Run();
}
