using Biometric.Mobile.ApplicationLayer.Abstractions;
using Biometric.Mobile.Core.Models;

namespace Biometric.Mobile.ApplicationLayer.Features.Main.TimeControl;

/// <summary>
/// Both records are empty markers that carry no data.
/// </summary>
public record ProcessAttendanceRequest;

public record ProcessAttendanceResponse;
