using Biometric.Mobile.Core.Models;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.Core.Abstractions.Services;

/// <summary>
/// Rules of the current work point for opening and closing shifts.
/// </summary>
public interface IAttendancePolicy
{
    Task<Result<bool>> IsThisDeviceAllowed(Guid pmid);

    Task<Result<bool>> IsWifiAllowed(WifiStateInfo wifi);

    Task<Result<bool>> IsOfflineAllowed();

    Task<Result<bool>> IsRequiredTerminalConnected(ConnectionInfo info);
}
