using Biometric.Mobile.Core.Models;

namespace Biometric.Mobile.Core.Abstractions.Services;

/// <summary>
/// Hears terminal heartbeats; ConnectionLost fires when they stop.
/// </summary>
public interface IConnectionListener
{
    Action<ConnectionInfo> ConnectionInfoRecieved { get; set; }

    Action ConnectionLost { get; set; }
}

public interface ITerminalDiscoverService
{
    CSharpFunctionalExtensions.Result<ConnectionInfo> GetCurrentConnectionInfo(Guid terminalGroupId);
}
