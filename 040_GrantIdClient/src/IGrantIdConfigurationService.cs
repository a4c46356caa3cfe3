using Grant.Id.Api.Applications;
using Grant.Id.Api.Scopes;
using Grant.Id.Api.Subscription;
using Grant.Id.Api.Subscriptions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Grant.Id.Client
{
    /// <summary>
    /// Grant.Id Configuration Service
    /// Application, Scope, Api calls
    /// </summary>
    public interface IGrantIdConfigurationService
    {
        /// <summary>
        /// Gets applications that you own from an array of ids
        /// </summary>
        /// <param name="applicationIds"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when no ids are found.</exception>
        Task<List<ApplicationInfoModel>> GetApplicationsAsync(IEnumerable<Guid> applicationIds);

        /// <summary>
        /// Get all applications owned by subscription
        /// </summary>
        Task<List<ApplicationInfoModel>> GetApplicationsAsync();

        /// <summary>
        /// Get application by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when no id is found.</exception>
        Task<ApplicationInfoModel> GetApplicationAsync(Guid applicationId);

        /// <summary>
        /// Checks to make sure application is owned
        /// Validation to check whether the given app id is present in any of the following:
        ///     1) App Id
        ///     2) Api Id
        /// </summary>
        /// <param name="appId"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when no id is found.</exception>
        Task<ValidateAppIdModel> ValidateAppIdAsync(string appId);

        /// <summary>
        /// Get application settings by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when no id is found.</exception>
        Task<ApplicationSettingsResponse> GetApplicationSettingsAsync(Guid applicationId);

        /// <summary>
        /// Create a new application
        /// </summary>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task<ApplicationModel> CreateApplicationAsync(ApplicationCreateRequest request);

        /// <summary>
        /// Get connect secret by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when no id is found.</exception>
        Task<ApplicationGenerateSecretResponse> GetApplicationSecretAsync(Guid applicationId);

        /// <summary>
        /// Updates a application by id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task<ApplicationModel> UpdateApplicationAsync(Guid applicationId, ApplicationPutRequest request);

        /// <summary>
        /// Revoke all application secrets by id by creating new ones
        /// </summary>
        /// <param name="applicationId"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when no id is found.</exception>
        Task RevokeAllSecretsFromApplicationAsync(Guid applicationId);

        /// <summary>
        /// Update Application Settings By ID
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task UpdateApplicationSettingsAsync(Guid applicationId, ApplicationSettingsRequest request);

        /// <summary>
        /// Deletes a application by id
        /// </summary>
        /// <param name="applicationId"></param>
        Task DeleteApplicationAsync(Guid applicationId);

        /// <summary>
        /// Get all scopes for subscription
        /// </summary>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when no id is found.</exception>
        Task<SubscriptionIdentityScopeResponse> GetIdentityScopesAsync();

        /// <summary>
        /// Updates a scope by id
        /// </summary>
        /// <param name="scopeId"></param>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task UpdateIdentityScopeAsync(int scopeId, IdentityScopePutRequest request);

        /// <summary>
        /// Deletes a scope by id
        /// </summary>
        /// <param name="scopeId"></param>
        Task DeleteIdentityScopeAsync(int scopeId);

        /// <summary>
        /// Create a new scope
        /// </summary>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task<IdentityScopeResponse> CreateIdentityScopeAsync(IdentityScopePostRequest request);

        /// <summary>
        /// Get all api connections for subscription
        /// </summary>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when no id is found.</exception>
        Task<SubscriptionApiConnectionResponse> GetApiConnectionsAsync();

        /// <summary>
        /// Updates an api connection by id
        /// </summary>
        /// <param name="apiConnectionId"></param>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task UpdateApiConnectionAsync(int apiConnectionId, ApiConnectionPutRequest request);

        /// <summary>
        /// Updates an api scope by id
        /// </summary>
        /// <param name="apiConnectionId"></param>
        /// <param name="apiScopeId"></param>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task UpdateApiScopeAsync(int apiConnectionId, int apiScopeId, ApiScopePutRequest request);

        /// <summary>
        /// Create Api Connection
        /// </summary>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task<ApiConnectionResponse> CreateApiConnectionAsync(ApiConnectionPostRequest request);

        /// <summary>
        /// Create Api Scope
        /// </summary>
        /// <param name="apiConnectionId"></param>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task<ApiScopeResponse> CreateApiScopeAsync(int apiConnectionId, ApiScopePostRequest request);

        /// <summary>
        /// Revoke all Api secrets by id by creating a new one
        /// </summary>
        /// <param name="apiConnectionId"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task RevokeAllSecretsFromApiAsync(int apiConnectionId);

        /// <summary>
        /// Create api secret when api connection
        /// </summary>
        /// <param name="apiConnectionId"></param>
        Task<ApiSecretGenerateResponse> CreateApiSecret(int apiConnectionId);

        /// <summary>
        /// Deletes an api scope by id
        /// </summary>
        /// <param name="apiConnectionId"></param>
        /// <param name="apiScopeId"></param>
        Task DeleteApiScopeAsync(int apiConnectionId, int apiScopeId);

        /// <summary>
        /// Deletes an api connection by id
        /// </summary>
        /// <param name="apiConnectionId"></param>
        Task DeleteApiConnectionAsync(int apiConnectionId);

        /// <summary>
        /// Get all claims supported by your subscription
        /// </summary>
        Task<SubscriptionClaimsResponse> GetClaimsAsync();

        /// <summary>
        /// Create a new claim
        /// </summary>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task CreateClaimAsync(SubscriptionClaimPostRequest request);

        /// <summary>
        /// Update a claim
        /// </summary>
        /// <param name="claimId"></param>
        /// <param name="request"></param>
        /// <exception cref="Newtonsoft.Json.JsonException">Thrown when JSON decoding fails.</exception>
        /// <exception cref="System.ComponentModel.DataAnnotations.ValidationException">Thrown when validation fails.</exception>
        Task UpdateClaimAsync(Guid claimId, SubscriptionClaimPutRequest request);

        /// <summary>
        /// Deletes a claim by id
        /// </summary>
        /// <param name="claimId"></param>
        Task DeleteClaimAsync(Guid claimId);
    }
}
