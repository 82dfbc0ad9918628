namespace Biometric.Mobile.Core.Abstractions.Services;

/// <summary>
/// Long-running work started once and suspended / resumed with the app.
/// </summary>
public interface IBackgroundService : IAsyncDisposable
{
    Task ExecuteAsync(CancellationToken token);

    void Suspend();

    void Resume();
}

public interface IBackgroundServiceRunner
{
    Task Run();

    Task Stop();

    void SuspendAll();

    void ResumeAll();
}
