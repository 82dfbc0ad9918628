/*
 * JSON shapes for the integration API, one namespace per endpoint: request bodies sent and
 * response bodies read. Ids arrive as strings and have to be parsed before they reach the
 * Guid-based models, whose Create methods reject empty ids. String properties default to empty, so
 * a field absent from the JSON reads as empty rather than null.
 */
namespace Biometric.Mobile.IntegrationClient.Requests.CreateCode
{
    public class CreateCodeRequest
    {
        public string Phone { get; set; } = string.Empty;
    }

    public class CreateCodeResponse
    {
        public string BotUrl { get; set; } = string.Empty;
        public string? Message { get; set; }
    }
}

namespace Biometric.Mobile.IntegrationClient.Requests.ConfirmCode
{
    public class ConfirmVerificationCodeRequest
    {
        public string Phone { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
    }

    public class ConfirmVerificationCodeResponse
    {
        public string Token { get; set; } = string.Empty;
    }
}

namespace Biometric.Mobile.IntegrationClient.Requests.CreateUser
{
    public class CreateUserRequest
    {
        public string Password { get; set; } = string.Empty;
        public string RegistrationCode { get; set; } = string.Empty;
    }

    public class CreateUserResponse
    {
        public string Message { get; set; } = string.Empty;
    }
}

namespace Biometric.Mobile.IntegrationClient.Requests.Token
{
    public class GetTokenRequest
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
    }

    public class GetTokenResponse
    {
        public string? Access { get; set; }
        public string? Refresh { get; set; }
    }
}

namespace Biometric.Mobile.IntegrationClient.Requests.Refresh
{
    public class RefreshTokenRequest
    {
        public string? Refresh { get; set; }
    }

    /// <summary>
    /// Carries only Access, so a refresh returns no new refresh token in this body.
    /// </summary>
    public class RefreshTokenResponse
    {
        public string? Access { get; set; }
    }
}

namespace Biometric.Mobile.IntegrationClient.Requests.Roles
{
    public class GetRolesResponse
    {
        /// <summary>
        /// Held as text; Role.Create rejects an empty Guid for its id and network id.
        /// </summary>
        public string Uuid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public bool IsMain { get; set; }
        public string NetworkUuid { get; set; } = string.Empty;
    }
}

namespace Biometric.Mobile.IntegrationClient.Requests.Networks
{
    public class GetNetworksResponse
    {
        public string NetworkUuid { get; set; } = string.Empty;
        public string NetworkName { get; set; } = string.Empty;
        public string EmployeeUuid { get; set; } = string.Empty;
        /// <summary>
        /// Integer employee id, matching the int BiometricEmployeeId on WorkPoint.
        /// </summary>
        public int BiometricId { get; set; }
        public string EmployeeName { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, like WorkPoint.DefaultPmid.
        /// </summary>
        public Guid? MainPmid { get; set; }
    }

    /// <summary>
    /// The body of every non-success answer.
    /// </summary>
    public class ErrorResponse
    {
        /// <summary>
        /// ApiResultHandler reads this after any non-success status; null or empty falls back to
        /// the status code and reason.
        /// </summary>
        public string? Message { get; set; }
    }
}

namespace Biometric.Mobile.IntegrationClient.Requests.Organizations
{
    public class GetOrganizationsResponse
    {
        public string Uuid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Terminal groups and connection settings are nested per organization; if absent from the
        /// JSON, they stay an empty list and default settings.
        /// </summary>
        public List<TerminalGroupResponse> TerminalGroups { get; set; } = new();
        public ConnectionSettingsResponse ConnectionSettings { get; set; } = new();
    }

    public class TerminalGroupResponse
    {
        public string Uuid { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Nullable, like the work point's allowed SSID and BSSID; an empty BSSID there means any
        /// access point.
        /// </summary>
        public string? SSID { get; set; }
        public string? BSSID { get; set; }
    }

    public class ConnectionSettingsResponse
    {
        /// <summary>
        /// A per-organization setting, so every terminal group under the organization shares the
        /// same offline and device rules.
        /// </summary>
        public bool OpenAttendanceOffline { get; set; }
        public string UniquePmid { get; set; } = string.Empty;
    }
}

namespace Biometric.Mobile.IntegrationClient.Requests.DeleteProfile
{
    public class DeleteProfilreResponse
    {
        public string Message { get; set; } = string.Empty;
    }
}

namespace Biometric.Mobile.IntegrationClient.Common
{
    /// <summary>
    /// One page of a paged list; Next is null on the last page.
    /// </summary>
    public class PaginationResult<T>
    {
        public string? Next { get; set; }
        /// <summary>
        /// Defaults to an empty list, so a page with no results field yields no items rather than
        /// null.
        /// </summary>
        public List<T> Results { get; set; } = new();
    }
}
