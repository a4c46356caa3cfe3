/*
 * Supplies the OAuth endpoints with identifier and agent-type checks, client maintenance, denial
 * redirects, and the claims principals for authorization-code and client-credentials grants. The
 * authorization path loads the consent and the client and checks them in getRejectionReasonAsync.
 * Any rejection is recorded as a model error before EnsureValidModel runs. After that, the
 * certificate authorization session is read, claims are built from the consent and the serialized
 * Amplia session, and the session data is deleted.
 */
using System.Security.Claims;
using System.Web;
using Melsano.Amplia.Client;
using Melsano.Pki;
using Melsano.Psc.Api;
using Melsano.Psc.Api.OAuthClients;
using Melsano.Psc.Api.Signatures;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.TicketProviders;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using OpenIddict.Abstractions;

namespace Melsano.Psc.Site.Business;

public class OAuthService(ExceptionBuilder exception,
    BusinessService businessService,
    AuthorizationService authorizationService,
    CertificateService certificateService,
    CertificateAuthorizationSessionService certificateAuthorizationSessionService,
    PscApplicationRepository pscApplicationRepository,
    PscAuthorizationRepository pscAuthorizationRepository,
    PscTokenRepository pscTokenRepository,
    ILogger<OAuthService> logger)
{
    /// <summary>
    /// An empty or null identifier gets a "required" error. Otherwise an identifier that fails
    /// validation gets an error naming the type's code. EnsureValidModel is called after either
    /// check.
    /// </summary>
    public void EnsureValidIdentifier(string identifier, IdentifierTypes identifierType, string fieldName)
    {
        if (string.IsNullOrEmpty(identifier))
        {
            businessService.AddModelError(fieldName, "Identifier is required");
        }
        else if (!IdentifierUtils.ValidateIdentifier(identifier, identifierType))
        {
            businessService.AddModelError(fieldName, "Identifier is not a valid " + identifierType.GetCode());
        }
        businessService.EnsureValidModel();
    }

    /// <summary>
    /// The agent type is read from the principal's claims. A mismatch throws an API error that
    /// carries both the actual and the required type.
    /// </summary>
    public void RequireAgentType(ClaimsPrincipal claimsPrincipal, AgentTypes requiredAgentType)
    {
        var agentType = OAuthClaims.GetAgentType(claimsPrincipal);
        if (agentType != requiredAgentType)
        {
            throw exception.Api(ErrorCodes.RequiredAgentTypeWasNotMet, new { AgentType = agentType, RequiredAgentType = requiredAgentType });
        }
    }

    /// <summary>
    /// The clientId from the body must equal the one passed in. Redirect URIs are checked against
    /// the registration certificate only when the application has a registration thumbprint;
    /// applications without one are updated without that check. The same entity instance is
    /// returned after the update.
    /// </summary>
    public async Task<PscApplication> UpdateClientAsync(ClientMaintenanceData data, string clientId)
    {
        if (data.ClientId != clientId)
        {
            throw exception.Api(ErrorCodes.RequestClientIdDoesNotMatchRetrievedClientId, new { RequestClientId = data.ClientId, ClientId = clientId });
        }
        var pscApplication = await pscApplicationRepository.SelectByClientIdRequiredAsync(clientId);

        if (pscApplication.RegistrationCertificateThumbprint != null)
        {
            PKCertificate registrationCertificate = await pscApplicationRepository.GetRegistrationCertificateAsync(pscApplication.ClientId);
            certificateService.VerifyRedirectUris(data.RedirectURIs, registrationCertificate);
        }

        await pscApplicationRepository.UpdateApplicationAsync(pscApplication, data);
        return pscApplication;
    }

    /// <summary>
    /// Uses the request's RedirectUri when one is present. Otherwise it falls back to the first
    /// entry of the JSON list stored in RedirectUris. For example, with two registered URIs and no
    /// RedirectUri in the request, the denial goes to the first one.
    /// </summary>
    public async Task<string> GetDenialRedirectUrlAsync(OpenIddictRequest request)
    {
        var pscApplication = await pscApplicationRepository.SelectByClientIdAsync(request.ClientId);
        var uris = JsonConvert.DeserializeObject<List<string>>(pscApplication.RedirectUris);
        var redirectUri = request.RedirectUri ?? uris[0];
        return Utils.BuildDenialRedirectUrl(request, redirectUri);
    }

    /// <summary>
    /// Passing the code-flow request turns on the consented-request and PKCE comparison in
    /// getRejectionReasonAsync.
    /// </summary>
    public async Task<ClaimsPrincipal> GetAuthorizationClaimsPrincipalAsync(OpenIddictRequest codeFlowRequest, string consentId)
    {
        return await getAuthorizationClaimsPrincipalAsync(codeFlowRequest.ClientId, consentId, codeFlowRequest);
    }

    /// <summary>
    /// Passing null skips the code-flow checks; the client, token-reuse and deleted-user checks
    /// still apply.
    /// </summary>
    public async Task<ClaimsPrincipal> GetAuthorizationClaimsPrincipalAsync(string clientId, string consentId)
    {
        return await getAuthorizationClaimsPrincipalAsync(clientId, consentId, null);
    }

    /// <summary>
    /// An empty consentId leaves the authorization null, which is rejected as "authorization not
    /// found". The detailed reason goes only to the debug log, while the caller sees the generic
    /// "rid" error.
    /// </summary>
    private async Task<ClaimsPrincipal> getAuthorizationClaimsPrincipalAsync(string clientId, string consentId, OpenIddictRequest codeFlowRequest)
    {
        PscAuthorization pscAuthorization = string.IsNullOrEmpty(consentId) ? null : await pscAuthorizationRepository.SelectByIdAsync(consentId);
        var application = await pscApplicationRepository.SelectByClientIdRequiredAsync(clientId);
        var reason = await getRejectionReasonAsync(pscAuthorization, application, codeFlowRequest);
        if (reason != null)
        {
            logger.LogDebug("Not authorized ({Reason}) -- clientId: {ClientId}, consentId: {ConsentId}", reason, clientId, consentId);
            businessService.AddModelError("rid", "Authorization is not valid.");
        }
        businessService.EnsureValidModel();

        (var session, _) = await certificateAuthorizationSessionService.GetAsync(pscAuthorization.CertificateAuthorizationSession);
        var ampliaSession = session.SerializedAmpliaSession;

        var authorizationClaims = OAuthClaims.CreateOAuthClaimsPrincipal(pscAuthorization, ampliaSession);

        // The session data is deleted only after the claims have taken the serialized Amplia
        // session from it.
        await certificateAuthorizationSessionService.DeleteSessionDataAsync(session);

        return authorizationClaims;
    }

    /// <summary>
    /// Returns the first reason that fails, or null when the consent may be used. The null check
    /// has to come first because every later check dereferences the authorization. Code-flow checks
    /// require a consented "code" request whose PKCE challenge and method match the incoming
    /// request exactly.
    /// </summary>
    private async Task<string> getRejectionReasonAsync(PscAuthorization authorization, PscApplication application, OpenIddictRequest codeFlowRequest)
    {
        if (authorization == null)
        {
            return "authorization not found";
        }
        if (authorization.Application.ClientId != application.ClientId)
        {
            return "authorization belongs to another client";
        }

        if (codeFlowRequest != null)
        {
            (string type, string challenge, string method) = await pscAuthorizationRepository.GetConsentedRequestAsync(authorization);

            if (type != OpenIddictConstants.ResponseTypes.Code)
            {
                return "authorization has no consented code flow request";
            }
            if (challenge != codeFlowRequest.CodeChallenge || method != codeFlowRequest.CodeChallengeMethod)
            {
                return "request differs from the consented one";
            }
        }

        // Any code or token already issued for this authorization rejects it, so one consent can
        // be exchanged only once.
        if (await pscTokenRepository.SelectByAuthorizationIdAsync(authorization.Id).AnyAsync())
        {
            return "a code or token was already issued";
        }

        if (!authorization.UserId.HasValue)
        {
            // A consent whose UserId has been cleared is treated as belonging to a deleted user.
            return "user is deleted";
        }

        return null;
    }

    /// <summary>
    /// Client credentials involve no consent or user: the principal carries only the client id, the
    /// application id and the ApiClient agent type.
    /// </summary>
    public async Task<ClaimsPrincipal> GetClientCredentialsClaimsPrincipalAsync(string clientId)
    {
        var application = await pscApplicationRepository.SelectByClientIdRequiredAsync(clientId);

        var applicationId = application.ApplicationId;
        var agentType = AgentTypes.ApiClient;

        return OAuthClaims.CreateOAuthClaimsPrincipal(clientId, applicationId, agentType);
    }
}
