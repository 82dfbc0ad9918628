using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Abstractions;

/// <summary>
/// The Get ID terminal's HTTP API; Initialize points the client at a discovered terminal.
/// </summary>
public interface ITerminalApiClient
{
    void Initialize(ConnectionInfo connectionInfo);

    Task<Result> TryPingAsync();

    Task<Result> TryProcessAttendanceAsync(Attendance attendance, Guid pmid);
}
