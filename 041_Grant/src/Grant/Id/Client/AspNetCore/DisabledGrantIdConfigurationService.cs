/*
 * Stands in for the configuration service when the Grant ID integration is switched off. Every
 * member of IGrantIdConfigurationService here throws a GrantIdDisabledException built by the
 * private ex helper. None of the methods is async, so the exception is thrown at the call itself
 * and no Task is ever returned for a caller to await. AddGrantId hands out this class instead of
 * GrantIdConfigurationService when GrantIdOptions.Enabled is false.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Scopes;
using Grant.Id.Api.Subscription;
using Grant.Id.Api.Subscriptions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Grant.Id.Client.AspNetCore
{
    /// <summary>
    /// Has no fields and no constructor parameters, so the container can build it without resolving
    /// any other service.
    /// </summary>
    public class DisabledGrantIdConfigurationService : IGrantIdConfigurationService
    {
        /// <summary>
        /// The throw happens at the call, not inside a Task, so code that stores the returned Task
        /// to await it later fails earlier, at the call line.
        /// </summary>
        public Task<ApiConnectionResponse> CreateApiConnectionAsync(ApiConnectionPostRequest request)
        {
            throw ex();
        }

        public Task<ApiScopeResponse> CreateApiScopeAsync(int apiConnectionId, ApiScopePostRequest request)
        {
            throw ex();
        }

        /// <summary>
        /// Lacks the Async suffix but follows the same pattern: no Task is returned and the call
        /// throws at once.
        /// </summary>
        public Task<ApiSecretGenerateResponse> CreateApiSecret(int apiConnectionId)
        {
            throw ex();
        }

        public Task<ApplicationModel> CreateApplicationAsync(ApplicationCreateRequest request)
        {
            throw ex();
        }

        public Task CreateClaimAsync(SubscriptionClaimPostRequest request)
        {
            throw ex();
        }

        public Task<IdentityScopeResponse> CreateIdentityScopeAsync(IdentityScopePostRequest request)
        {
            throw ex();
        }

        public Task DeleteApiConnectionAsync(int apiConnectionId)
        {
            throw ex();
        }

        public Task DeleteApiScopeAsync(int apiConnectionId, int apiScopeId)
        {
            throw ex();
        }

        public Task DeleteApplicationAsync(Guid applicationId)
        {
            throw ex();
        }

        public Task DeleteClaimAsync(Guid claimId)
        {
            throw ex();
        }

        public Task DeleteIdentityScopeAsync(int scopeId)
        {
            throw ex();
        }

        public Task<SubscriptionApiConnectionResponse> GetApiConnectionsAsync()
        {
            throw ex();
        }

        public Task<ApplicationInfoModel> GetApplicationAsync(Guid applicationId)
        {
            throw ex();
        }

        /// <summary>
        /// Both GetApplicationsAsync overloads throw alike; the applicationIds sequence is never
        /// read, so null or empty input makes no difference.
        /// </summary>
        public Task<List<ApplicationInfoModel>> GetApplicationsAsync(IEnumerable<Guid> applicationIds)
        {
            throw ex();
        }

        public Task<List<ApplicationInfoModel>> GetApplicationsAsync()
        {
            throw ex();
        }

        public Task<ApplicationGenerateSecretResponse> GetApplicationSecretAsync(Guid applicationId)
        {
            throw ex();
        }

        public Task<ApplicationSettingsResponse> GetApplicationSettingsAsync(Guid applicationId)
        {
            throw ex();
        }

        public Task<SubscriptionClaimsResponse> GetClaimsAsync()
        {
            throw ex();
        }

        public Task<SubscriptionIdentityScopeResponse> GetIdentityScopesAsync()
        {
            throw ex();
        }

        public Task RevokeAllSecretsFromApiAsync(int apiConnectionId)
        {
            throw ex();
        }

        public Task RevokeAllSecretsFromApplicationAsync(Guid applicationId)
        {
            throw ex();
        }

        public Task UpdateApiConnectionAsync(int apiConnectionId, ApiConnectionPutRequest request)
        {
            throw ex();
        }

        public Task UpdateApiScopeAsync(int apiConnectionId, int apiScopeId, ApiScopePutRequest request)
        {
            throw ex();
        }

        public Task<ApplicationModel> UpdateApplicationAsync(Guid applicationId, ApplicationPutRequest request)
        {
            throw ex();
        }

        public Task UpdateApplicationSettingsAsync(Guid applicationId, ApplicationSettingsRequest request)
        {
            throw ex();
        }

        public Task UpdateClaimAsync(Guid claimId, SubscriptionClaimPutRequest request)
        {
            throw ex();
        }

        public Task UpdateIdentityScopeAsync(int scopeId, IdentityScopePutRequest request)
        {
            throw ex();
        }

        /// <summary>
        /// appId is not checked, so null, empty or any other value all lead to the same exception.
        /// </summary>
        public Task<ValidateAppIdModel> ValidateAppIdAsync(string appId)
        {
            throw ex();
        }

        /// <summary>
        /// Builds a new exception on each call rather than reusing one, and the stack trace is set
        /// by the throw in the calling member, so it names that member.
        /// </summary>
        Exception ex()
        {
            return new GrantIdDisabledException();
        }
    }
}
