/*
 * Exposes each identity service configuration endpoint (applications, identity scopes, API
 * connections with their scopes and secrets, and claims) as one async method that picks an HTTP
 * verb and a relative path and hands them to a single GrantIdHttpClient. That client adds the
 * subscription's bearer token and culture to every call, sends any request object as JSON, and
 * turns a non-success status into a GrantIdApiException. Because of that, none of these methods
 * report errors as return values. Methods with a model type deserialize the response text, getting
 * null for an empty body. Methods returning a bare Task ignore the response text.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Scopes;
using Grant.Id.Api.Subscription;
using Grant.Id.Api.Subscriptions;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Grant.Id.Client
{
    /// <summary>
    /// IGrantIdConfigurationService over the identity service API (api/applications, api/scopes,
    /// api/api-connections, api/claims).
    /// </summary>
    public class GrantIdConfigurationService : IGrantIdConfigurationService
    {
        /// <summary>
        /// Built once from the subscription, but the client reads the subscription's URI, token and
        /// culture again on every send, not at construction.
        /// </summary>
        private readonly GrantIdHttpClient client;

        public GrantIdConfigurationService(IGrantIdSubscription subscription)
        {
            client = new GrantIdHttpClient(subscription);
        }

        /// <summary>
        /// Query writes one "ids" parameter per Guid, e.g. two ids give
        /// "?ids=&lt;first&gt;&amp;ids=&lt;second&gt;". A null or empty sequence adds nothing, so
        /// the request becomes the same as the parameterless overload below.
        /// </summary>
        public Task<List<ApplicationInfoModel>> GetApplicationsAsync(IEnumerable<Guid> applicationIds) => client.SendAsync<List<ApplicationInfoModel>>(HttpMethod.Get, "api/applications" + GrantIdHttpClient.Query(("ids", applicationIds)));
        public Task<List<ApplicationInfoModel>> GetApplicationsAsync() => client.SendAsync<List<ApplicationInfoModel>>(HttpMethod.Get, "api/applications");
        public Task<ApplicationInfoModel> GetApplicationAsync(Guid applicationId) => client.SendAsync<ApplicationInfoModel>(HttpMethod.Get, $"api/applications/{applicationId}");
        /// <summary>
        /// appId is escaped by Query. A null appId drops the parameter, and the request goes out
        /// with no query string at all.
        /// </summary>
        public Task<ValidateAppIdModel> ValidateAppIdAsync(string appId) => client.SendAsync<ValidateAppIdModel>(HttpMethod.Get, "api/applications/validate-app-id" + GrantIdHttpClient.Query(("appId", appId)));
        public Task<ApplicationSettingsResponse> GetApplicationSettingsAsync(Guid applicationId) => client.SendAsync<ApplicationSettingsResponse>(HttpMethod.Get, $"api/applications/{applicationId}/settings");
        public Task<ApplicationModel> CreateApplicationAsync(ApplicationCreateRequest request) => client.SendAsync<ApplicationModel>(HttpMethod.Post, "api/applications", request);
        public Task<ApplicationGenerateSecretResponse> GetApplicationSecretAsync(Guid applicationId) => client.SendAsync<ApplicationGenerateSecretResponse>(HttpMethod.Get, $"api/applications/{applicationId}/secret");
        public Task<ApplicationModel> UpdateApplicationAsync(Guid applicationId, ApplicationPutRequest request) => client.SendAsync<ApplicationModel>(HttpMethod.Put, $"api/applications/{applicationId}", request);
        /// <summary>
        /// No body is passed, so the POST carries no content. Only a failure status matters, since
        /// the answer text is dropped.
        /// </summary>
        public Task RevokeAllSecretsFromApplicationAsync(Guid applicationId) => client.SendAsync(HttpMethod.Post, $"api/applications/{applicationId}/secret/revoke");
        public Task UpdateApplicationSettingsAsync(Guid applicationId, ApplicationSettingsRequest request) => client.SendAsync(HttpMethod.Put, $"api/applications/{applicationId}/settings", request);
        public Task DeleteApplicationAsync(Guid applicationId) => client.SendAsync(HttpMethod.Delete, $"api/applications/{applicationId}");
        /// <summary>
        /// Paths have no leading slash on purpose: they are resolved relative to
        /// IdentityServiceUri, so any path prefix in that URI is kept only if it ends with '/'.
        /// </summary>
        public Task<SubscriptionIdentityScopeResponse> GetIdentityScopesAsync() => client.SendAsync<SubscriptionIdentityScopeResponse>(HttpMethod.Get, "api/scopes");
        public Task UpdateIdentityScopeAsync(int scopeId, IdentityScopePutRequest request) => client.SendAsync(HttpMethod.Put, $"api/scopes/{scopeId}", request);
        public Task DeleteIdentityScopeAsync(int scopeId) => client.SendAsync(HttpMethod.Delete, $"api/scopes/{scopeId}");
        public Task<IdentityScopeResponse> CreateIdentityScopeAsync(IdentityScopePostRequest request) => client.SendAsync<IdentityScopeResponse>(HttpMethod.Post, "api/scopes", request);
        public Task<SubscriptionApiConnectionResponse> GetApiConnectionsAsync() => client.SendAsync<SubscriptionApiConnectionResponse>(HttpMethod.Get, "api/api-connections");
        public Task UpdateApiConnectionAsync(int apiConnectionId, ApiConnectionPutRequest request) => client.SendAsync(HttpMethod.Put, $"api/api-connections/{apiConnectionId}", request);
        public Task UpdateApiScopeAsync(int apiConnectionId, int apiScopeId, ApiScopePutRequest request) => client.SendAsync(HttpMethod.Put, $"api/api-connections/{apiConnectionId}/scopes/{apiScopeId}", request);
        public Task<ApiConnectionResponse> CreateApiConnectionAsync(ApiConnectionPostRequest request) => client.SendAsync<ApiConnectionResponse>(HttpMethod.Post, "api/api-connections", request);
        public Task<ApiScopeResponse> CreateApiScopeAsync(int apiConnectionId, ApiScopePostRequest request) => client.SendAsync<ApiScopeResponse>(HttpMethod.Post, $"api/api-connections/{apiConnectionId}/scopes", request);
        public Task RevokeAllSecretsFromApiAsync(int apiConnectionId) => client.SendAsync(HttpMethod.Post, $"api/api-connections/{apiConnectionId}/secrets/revoke");
        /// <summary>
        /// A POST without a body; the generated secret is read back from the deserialized response.
        /// </summary>
        public Task<ApiSecretGenerateResponse> CreateApiSecret(int apiConnectionId) => client.SendAsync<ApiSecretGenerateResponse>(HttpMethod.Post, $"api/api-connections/{apiConnectionId}/secrets");
        public Task DeleteApiScopeAsync(int apiConnectionId, int apiScopeId) => client.SendAsync(HttpMethod.Delete, $"api/api-connections/{apiConnectionId}/scopes/{apiScopeId}");
        public Task DeleteApiConnectionAsync(int apiConnectionId) => client.SendAsync(HttpMethod.Delete, $"api/api-connections/{apiConnectionId}");
        public Task<SubscriptionClaimsResponse> GetClaimsAsync() => client.SendAsync<SubscriptionClaimsResponse>(HttpMethod.Get, "api/claims");
        /// <summary>
        /// Create returns no model here. Success is judged only by the status code, so an empty
        /// answer is accepted.
        /// </summary>
        public Task CreateClaimAsync(SubscriptionClaimPostRequest request) => client.SendAsync(HttpMethod.Post, "api/claims", request);
        public Task UpdateClaimAsync(Guid claimId, SubscriptionClaimPutRequest request) => client.SendAsync(HttpMethod.Put, $"api/claims/{claimId}", request);
        /// <summary>
        /// Like the other deletes, this sends no body, and the server's answer text is ignored.
        /// </summary>
        public Task DeleteClaimAsync(Guid claimId) => client.SendAsync(HttpMethod.Delete, $"api/claims/{claimId}");
    }
}
