using System.Collections.Generic;
using System.Text.Json.Serialization;
using Biometric.Mobile.Core.ValueObjects;
using Biometric.Mobile.IntegrationClient.Common;
using Biometric.Mobile.IntegrationClient.Requests.ConfirmCode;
using Biometric.Mobile.IntegrationClient.Requests.CreateCode;
using Biometric.Mobile.IntegrationClient.Requests.CreateUser;
using Biometric.Mobile.IntegrationClient.Requests.DeleteProfile;
using Biometric.Mobile.IntegrationClient.Requests.Networks;
using Biometric.Mobile.IntegrationClient.Requests.Organizations;
using Biometric.Mobile.IntegrationClient.Requests.Refresh;
using Biometric.Mobile.IntegrationClient.Requests.Roles;
using Biometric.Mobile.IntegrationClient.Requests.Token;
using System;

namespace Biometric.Mobile.IntegrationClient;

[JsonSourceGenerationOptions(
  PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
  WriteIndented = false)]

[JsonSerializable(typeof(CreateCodeRequest))]
[JsonSerializable(typeof(CreateCodeResponse))]
[JsonSerializable(typeof(GetTokenRequest))]
[JsonSerializable(typeof(GetTokenResponse))]
[JsonSerializable(typeof(RefreshTokenRequest))]
[JsonSerializable(typeof(RefreshTokenResponse))]
[JsonSerializable(typeof(ConfirmVerificationCodeRequest))]
[JsonSerializable(typeof(ConfirmVerificationCodeResponse))]
[JsonSerializable(typeof(CreateUserRequest))]
[JsonSerializable(typeof(CreateUserResponse))]
[JsonSerializable(typeof(Phone))]
[JsonSerializable(typeof(Guid?))]
[JsonSerializable(typeof(Guid))]
[JsonSerializable(typeof(GetNetworksResponse))]
[JsonSerializable(typeof(GetOrganizationsResponse))]
[JsonSerializable(typeof(DeleteProfilreResponse))]
[JsonSerializable(typeof(ErrorResponse))]
[JsonSerializable(typeof(List<GetNetworksResponse>))]
[JsonSerializable(typeof(List<GetRolesResponse>))]
[JsonSerializable(typeof(PaginationResult<GetOrganizationsResponse>))]
[JsonSerializable(typeof(PaginationResult<GetNetworksResponse>))]
[JsonSerializable(typeof(PaginationResult<GetRolesResponse>))]
internal partial class IntegrationJsonContext : JsonSerializerContext
{ }
