namespace Biometric.Mobile.IntegrationClient
{
    using System;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;
    using Biometric.Mobile.Core.ValueObjects;
    using Biometric.Mobile.IntegrationClient.Common;
using Biometric.Mobile.IntegrationClient.Requests.CreateCode;
    using Biometric.Mobile.IntegrationClient.Requests.ConfirmCode;
    using Biometric.Mobile.IntegrationClient.Requests.CreateUser;
    using Biometric.Mobile.IntegrationClient.Requests.DeleteProfile;
    using Biometric.Mobile.IntegrationClient.Requests.Networks;
    using Biometric.Mobile.IntegrationClient.Requests.Organizations;
    using Biometric.Mobile.IntegrationClient.Requests.Refresh;
    using Biometric.Mobile.IntegrationClient.Requests.Roles;
    using Biometric.Mobile.IntegrationClient.Requests.Token;


    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(global::System.Text.Json.JsonSerializerDefaults.General, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, WriteIndented = false)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.CreateCode.CreateCodeRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.CreateCode.CreateCodeResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.Token.GetTokenRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.Token.GetTokenResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.Refresh.RefreshTokenRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.Refresh.RefreshTokenResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.ConfirmCode.ConfirmVerificationCodeRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.ConfirmCode.ConfirmVerificationCodeResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.CreateUser.CreateUserRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.CreateUser.CreateUserResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.Core.ValueObjects.Phone))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Guid?))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Guid))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.Networks.GetNetworksResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.Organizations.GetOrganizationsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.DeleteProfile.DeleteProfilreResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Requests.Networks.ErrorResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Biometric.Mobile.IntegrationClient.Requests.Networks.GetNetworksResponse>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Biometric.Mobile.IntegrationClient.Requests.Roles.GetRolesResponse>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Common.PaginationResult<global::Biometric.Mobile.IntegrationClient.Requests.Organizations.GetOrganizationsResponse>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Common.PaginationResult<global::Biometric.Mobile.IntegrationClient.Requests.Networks.GetNetworksResponse>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Biometric.Mobile.IntegrationClient.Common.PaginationResult<global::Biometric.Mobile.IntegrationClient.Requests.Roles.GetRolesResponse>))]
    internal partial class IntegrationJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
