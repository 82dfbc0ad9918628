/*
 * Wraps the mobile-client endpoints of an integration HTTP service behind IIntegrationApiClient.
 * Each call builds an HttpRequestMessage with source-generated JSON content and a common set of
 * device headers, then passes it to ApiResultHandler, which turns the response into a Result. The
 * constructor chains HttpClient into HttpService through TokenManager, and TokenManager is given
 * this class's raw token methods as delegates. Device metadata is fetched from the provider on the
 * first request and cached for every later one. Work points are assembled by walking networks,
 * then each network's paged organizations, then their terminal groups.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Biometric.Mobile.Core.Abstractions;
using Biometric.Mobile.Core.Models;
using Biometric.Mobile.Core.ValueObjects;
using Biometric.Mobile.IntegrationClient.Common;
using Biometric.Mobile.IntegrationClient.Helpers;
using Biometric.Mobile.IntegrationClient.Internal;
using Biometric.Mobile.IntegrationClient.Requests.ConfirmCode;
using Biometric.Mobile.IntegrationClient.Requests.CreateCode;
using Biometric.Mobile.IntegrationClient.Requests.CreateUser;
using Biometric.Mobile.IntegrationClient.Requests.DeleteProfile;
using Biometric.Mobile.IntegrationClient.Requests.Networks;
using Biometric.Mobile.IntegrationClient.Requests.Organizations;
using Biometric.Mobile.IntegrationClient.Requests.Refresh;
using Biometric.Mobile.IntegrationClient.Requests.Roles;
using Biometric.Mobile.IntegrationClient.Requests.Token;
using CSharpFunctionalExtensions;

namespace Biometric.Mobile.IntegrationClient;

public class IntegrationApiClient : IIntegrationApiClient
{
    private readonly HttpClient _client;
    private readonly IAccesTokenProvider _accesTokenProvider;
    private readonly TokenManager _tokenManager;
    private readonly HttpService _httpService;
    private readonly ApiResultHandler _handler;

    /// <summary>
    /// Filled by the first successful AddDefaultHeaders call and only read after that. Nothing in
    /// this class clears it, so later changes reported by the provider are not picked up.
    /// </summary>
    private MobileData? _mobileData;

    public IntegrationApiClient(IAccesTokenProvider accesTokenProvider)
    {
        _accesTokenProvider = accesTokenProvider ?? throw new ArgumentNullException(nameof(accesTokenProvider));
        // Endpoint paths below are relative, such as "mobile_client/token/", and resolve against
        // BaseAddress. Under standard Uri rules a base without a trailing slash would lose its
        // last segment, so an override in BIOMETRIC_INTEGRATION_URL should end in "/".
        _client = new HttpClient()
        {
            BaseAddress = new Uri(Environment.GetEnvironmentVariable("BIOMETRIC_INTEGRATION_URL") ?? "https://integration.service.example/api/0/"),
            Timeout = TimeSpan.FromSeconds(30)
        };

        // The order matters because each object takes the one built before it. TokenManager
        // receives RawGetTokenAsync and RawRefreshTokenAsync directly, together with a one-day
        // span, rather than the public wrappers.
        _tokenManager = new TokenManager(_accesTokenProvider, RawGetTokenAsync, RawRefreshTokenAsync, TimeSpan.FromDays(1));
        _httpService = new HttpService(_client, _tokenManager);
        _handler = new ApiResultHandler(_httpService);
    }

    public async Task<Result<string>> CreateCodeAsync(Phone phone)
    {
        var codeRequest = new CreateCodeRequest()
        {
            Phone = phone.Number
        };

        using var request = new HttpRequestMessage(HttpMethod.Post, $"mobile_client/phone/create_code/");
        // Throws a plain Exception if the provider cannot supply mobile data, so that failure
        // surfaces as an exception rather than as a failed Result.
        await AddDefaultHeaders(request);
        request.Content = JsonContent.Create(codeRequest, IntegrationJsonContext.Default.CreateCodeRequest);

        // The second and third lambdas give Handle a condition on the response and a message built
        // from it; a null Message becomes "Bot link is empty". This call passes false for the
        // flag, like the token and registration calls, while the role, network, organization and
        // profile calls pass true.
        return await _handler.Handle<CreateCodeResponse, string>(request,
            resp => resp.BotUrl,
            resp => !string.IsNullOrEmpty(resp.Message),
            resp => resp.Message ?? "Bot link is empty",
            false,
            jsonTypeInfo: IntegrationJsonContext.Default.CreateCodeResponse);
    }

    /// <summary>
    /// Runs the same routine that TokenManager uses, so behaviour matches the token manager's own
    /// requests.
    /// </summary>
    public async Task<Result<AccessToken>> GetTokenAsync(Phone phone, string password)
    {
        return await RawGetTokenAsync(phone, password);
    }

    public async Task<Result<AccessToken>> RefreshTokenAsync(AccessToken currentToken)
    {
        return await RawRefreshTokenAsync(currentToken);
    }

    public async Task<Result<string>> ConfirmVerificationCodeAsync(Phone phone, string code)
    {
        var tokenRequest = new ConfirmVerificationCodeRequest()
        {
            Phone = phone.Number,
            Code = code
        };

        using var request = new HttpRequestMessage(HttpMethod.Post, $"mobile_client/phone/confirm_code/");
        await AddDefaultHeaders(request);
        request.Content = JsonContent.Create(tokenRequest, IntegrationJsonContext.Default.ConfirmVerificationCodeRequest);

        return await _handler.Handle<ConfirmVerificationCodeResponse, string>(request,
            r => r.Token,
            null,
            null,
            false,
            jsonTypeInfo: IntegrationJsonContext.Default.ConfirmVerificationCodeResponse);
    }

    public async Task<Result<string>> CreateUserAsync(string password, string registrationCode, string registrationToken)
    {
        var tokenRequest = new CreateUserRequest()
        {
            Password = password,
            RegistrationCode = registrationCode
        };

        using var request = new HttpRequestMessage(HttpMethod.Post, $"mobile_client/registration/create_user/");
        await AddDefaultHeaders(request);
        request.Content = JsonContent.Create(tokenRequest, IntegrationJsonContext.Default.CreateUserRequest);
        // The registration token is placed verbatim in the Authorization header with no scheme
        // prefix added.
        request.Headers.Add("Authorization", registrationToken);

        return await _handler.Handle<CreateUserResponse, string>(request,
            r => r.Message,
            null,
            null,
            false,
            jsonTypeInfo: IntegrationJsonContext.Default.CreateUserResponse);
    }

    public async Task<Result<IEnumerable<Role>>> GetRolesAsync()
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "mobile_client/my_roles/");

        await AddDefaultHeaders(request);
        var networkIdResult = await _accesTokenProvider.GetCurrentNetworkId();

        return await _handler.Handle<List<GetRolesResponse>, IEnumerable<Role>>(request,
            r => r.Select(role => Role.Create(Guid.Parse(role.Uuid), role.Name, role.IsMain, Guid.Parse(role.NetworkUuid)))
                .Where(roleResult => roleResult.IsSuccess)
                .Select(roleResult => roleResult.Value),
            null,
            null,
            true,
            jsonTypeInfo: IntegrationJsonContext.Default.ListGetRolesResponse);
    }

    /// <summary>
    /// Stops at the first failed network or organization request and returns its error. A null
    /// entry in the network list aborts with "There are no available networks", and an empty list
    /// yields an empty success.
    /// </summary>
    public async Task<Result<IEnumerable<WorkPoint>>> GetWorkPointsAsync()
    {
        var result = new List<WorkPoint>();
        var errors = new List<string>();

        var networkResult = await GetNetworksAsync();
        if (networkResult.IsFailure)
        {
            return Result.Failure<IEnumerable<WorkPoint>>(networkResult.Error);
        }

        foreach (var network in networkResult.Value)
        {
            if (network == null)
            {
                return Result.Failure<IEnumerable<WorkPoint>>("There are no available networks");
            }

            var organizationsResult = await GetOrganizationsAsync(network.NetworkUuid);
            if (organizationsResult.IsFailure)
            {
                return Result.Failure<IEnumerable<WorkPoint>>(organizationsResult.Error);
            }

            foreach (var organization in organizationsResult.Value)
            {
                foreach (var ter in organization.TerminalGroups)
                {
                    // Creates one work point per terminal group, repeating the network and
                    // organization fields; for example, an organization with two terminal groups
                    // yields two work points. Guid.Parse throws on any malformed uuid, and
                    // UniquePmid is mapped through FromString.
                    var workPointResult = WorkPoint.Create(Guid.Parse(network.NetworkUuid),
                                                            network.NetworkName,
                                                            Guid.Parse(organization.Uuid),
                                                            organization.Name,
                                                            Guid.Parse(ter.Uuid),
                                                            ter.Name,
                                                            ter.SSID,
                                                            ter.BSSID,
                                                            organization.ConnectionSettings.OpenAttendanceOffline,
                                                            FromString(organization.ConnectionSettings.UniquePmid),
                                                            Guid.Parse(network.EmployeeUuid),
                                                            network.BiometricId,
                                                            network.EmployeeName,
                                                            network.MainPmid
                                                            );
                    // A work point that WorkPoint.Create rejects is left out of the returned list.
                    if (workPointResult.IsFailure)
                    {
                        errors.Add(workPointResult.Error);
                    }
                    else
                    {
                        result.Add(workPointResult.Value);
                    }
                }
            }
        }

        // The List converts implicitly into a successful Result.
        return result;
    }

    public async Task<Result<string>> DeleteProfileAsync()
    {
        // Sends a POST with no body; only the default headers identify the caller.
        using var request = new HttpRequestMessage(HttpMethod.Post, "mobile_client/delete_account/");

        await AddDefaultHeaders(request);
        return await _handler.Handle<DeleteProfilreResponse, string>(request,
            r => r.Message,
            null,
            null,
            true,
            jsonTypeInfo: IntegrationJsonContext.Default.DeleteProfilreResponse);
    }

    public async Task<Result<string>> RemoveFromNetwork(Guid network)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "mobile_client/block_me/");

        await AddDefaultHeaders(request);
        // Uses the Guid overload, so the NetworkId header is the given id in Guid's default
        // hyphenated form, not the provider's current network.
        await AddNetworkHeaders(request, network);
        return await _handler.Handle<DeleteProfilreResponse, string>(request,
            r => r.Message,
            null,
            null,
            true,
            jsonTypeInfo: IntegrationJsonContext.Default.DeleteProfilreResponse);
    }

    private async Task<Result<List<GetNetworksResponse>>> GetNetworksAsync()
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "mobile_client/available_networks/");

        await AddDefaultHeaders(request);

        return await _handler.Handle<List<GetNetworksResponse>, List<GetNetworksResponse>>(request,
            r => r,
            null,
            null,
            true,
            jsonTypeInfo: IntegrationJsonContext.Default.ListGetNetworksResponse);
    }

    private async Task<Result<List<GetOrganizationsResponse>>> GetOrganizationsAsync(string networkId)
    {
        // The delegate runs on every page request after the default headers are added, so every
        // page carries this network's NetworkId.
        return await GetObjectsWithPaginationAsync<GetOrganizationsResponse>("mobile_client/my_organizations/", message =>
        {
            message.Headers.Add("NetworkId", networkId);
        });
    }

    /// <summary>
    /// Requests page 1, 2, 3 and so on until a response has a null Next. For example, if Next is
    /// set on pages 1 and 2 and null on page 3, three requests are made and the results are
    /// concatenated in page order. The url must not already carry a query string, because "?page="
    /// is appended to it.
    /// </summary>
    private async Task<Result<List<T>>> GetObjectsWithPaginationAsync<T>(string url,
                           Action<HttpRequestMessage>? messageDelegate = null) where T : class
    {
        var page = 1;
        PaginationResult<T>? parsedResponse = null;
        var objectList = new List<T>();

        do
        {

            // Declared inside the loop so each page's request is disposed before the next one is
            // built.
            using var request = new HttpRequestMessage(HttpMethod.Get, $"{url}?page={page}");

            await AddDefaultHeaders(request);
            messageDelegate?.Invoke(request);

            // GetPaginationTypeInfo throws InvalidOperationException for a T missing from
            // PaginationTypeMap, after the headers are added but before any request is sent.
            var objectsResult = await _handler.Handle<PaginationResult<T>, PaginationResult<T>>(request,
                r => r,
                null,
                null,
                true,
                jsonTypeInfo: (JsonTypeInfo<PaginationResult<T>>)GetPaginationTypeInfo<T>());

            // Any failed page discards the items gathered from earlier pages.
            if (objectsResult.IsFailure)
                return Result.Failure<List<T>>(objectsResult.Error);

            parsedResponse = objectsResult.Value;
            // List.AddRange throws ArgumentNullException if a page has null Results.
            objectList.AddRange(objectsResult.Value.Results);

            page++;

        } while (parsedResponse?.Next is not null);

        return objectList;
    }

    private async Task<Result<AccessToken>> RawGetTokenAsync(Phone phone, string password, CancellationToken cancellationToken = default)
    {
        // The phone number is sent as the username.
        var tokenRequest = new GetTokenRequest()
        {
            Username = phone.Number,
            Password = password
        };

        using var request = new HttpRequestMessage(HttpMethod.Post, $"mobile_client/token/");
        await AddDefaultHeaders(request);
        request.Content = JsonContent.Create(tokenRequest, IntegrationJsonContext.Default.GetTokenRequest);

        return await _handler.Handle<GetTokenResponse, AccessToken>(request,
            r => new AccessToken()
            {
                Access = r.Access,
                Refresh = r.Refresh
            },
            null,
            null,
            false,
            jsonTypeInfo: IntegrationJsonContext.Default.GetTokenResponse);
    }

    private async Task<Result<AccessToken>> RawRefreshTokenAsync(AccessToken? currentToken, CancellationToken cancellationToken = default)
    {
        // A null currentToken sends a null refresh value rather than being rejected here.
        var tokenRequest = new RefreshTokenRequest()
        {
            Refresh = currentToken?.Refresh
        };

        using var request = new HttpRequestMessage(HttpMethod.Post, $"mobile_client/token/refresh/");
        await AddDefaultHeaders(request);
        request.Content = JsonContent.Create(tokenRequest, IntegrationJsonContext.Default.RefreshTokenRequest);

        // The refresh response supplies only a new access token, so the returned AccessToken keeps
        // the caller's existing refresh token.
        return await _handler.Handle<RefreshTokenResponse, AccessToken>(request,
            r => new AccessToken()
            {
                Access = r.Access,
                Refresh = currentToken?.Refresh
            },
            null,
            null,
            false,
            jsonTypeInfo: IntegrationJsonContext.Default.RefreshTokenResponse);
    }

    /// <summary>
    /// Matching is exact and case-sensitive. Any value other than the three listed falls back to
    /// WithOutVerification.
    /// </summary>
    private UniqueDeviceMode FromString(string str) => str switch
    {
        "only_one" => UniqueDeviceMode.OnlyOne,
        "only_view" => UniqueDeviceMode.OnlyView,
        "without_verification" => UniqueDeviceMode.WithOutVerification,
        _ => UniqueDeviceMode.WithOutVerification
    };

    private async Task AddDefaultHeaders(HttpRequestMessage message)
    {
        // The provider is only consulted while the cache is empty; a failure is not cached, so the
        // next request asks again.
        var mobileDataResult = _mobileData != null ? Result.Success(_mobileData) : await _accesTokenProvider.GetMobileData();
        if (mobileDataResult.IsFailure)
        {
            throw new Exception(mobileDataResult.Error);
        }

        _mobileData = mobileDataResult.Value;
        // Each header falls back to a literal when _mobileData is null. DeviceName is passed
        // through ToBase64String before it is sent.
        message.Headers.Add("MobileAppVersion", _mobileData?.MobileAppVersion ?? "not specified");
        message.Headers.Add("pmid", _mobileData?.Pmid.ToString() ?? "4d30511c-d96a-48a7-8184-e02b7e9fc15e");
        message.Headers.Add("DeviceName", _mobileData?.DeviceName.ToBase64String() ?? "test".ToBase64String());
        message.Headers.Add("DeviceInfo", _mobileData?.DeviceInfo ?? "test");
        message.Headers.Add("OSVersion", _mobileData?.OSVersion ?? "1.1.1");
    }

    private async Task AddNetworkHeaders(HttpRequestMessage message)
    {
        // Reads the current network from the provider, throws a plain Exception on failure, and
        // sends "test" when the value is null.
        var result = await _accesTokenProvider.GetCurrentNetworkId();
        if (result.IsFailure)
        {
            throw new Exception(result.Error);
        }

        message.Headers.Add("NetworkId", result.Value ?? "test");
    }

    /// <summary>
    /// Finishes synchronously and returns a completed task, so it can be awaited the same way as
    /// the provider-based overload.
    /// </summary>
    private Task AddNetworkHeaders(HttpRequestMessage message, Guid networkId)
    {
        message.Headers.Add("NetworkId", networkId.ToString());
        return Task.CompletedTask;
    }

    /// <summary>
    /// Static, so it is shared by all instances. The factories defer access to the
    /// IntegrationJsonContext properties until lookup. A new paged item type needs an entry here as
    /// well as its PaginationResult registration in IntegrationJsonContext.
    /// </summary>
    private static readonly Dictionary<Type, Func<JsonTypeInfo>> PaginationTypeMap = new()
    {
        [typeof(GetNetworksResponse)] = () => IntegrationJsonContext.Default.PaginationResultGetNetworksResponse,
        [typeof(GetOrganizationsResponse)] = () => IntegrationJsonContext.Default.PaginationResultGetOrganizationsResponse,
        [typeof(GetRolesResponse)] = () => IntegrationJsonContext.Default.PaginationResultGetRolesResponse,
    };

    /// <summary>
    /// The lookup uses the exact typeof(T), so a derived or base type of a registered item does not
    /// match.
    /// </summary>
    private JsonTypeInfo GetPaginationTypeInfo<T>() =>
        PaginationTypeMap.TryGetValue(typeof(T), out var factory)
            ? factory()
            : throw new InvalidOperationException($"PaginationResult<{typeof(T).Name}> is not registered in IntegrationJsonContext");
}
