using Melsano.Pki;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Certificates;
using Melsano.Psc.Api.OAuthClients;
using Melsano.Psc.Api.Signatures;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Classes.Json;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Api;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using OpenIddict.Abstractions;
using OpenIddict.Server.AspNetCore;
using Certificate = Melsano.Psc.Site.Entities.Certificate;
using System.Security.Claims;

namespace Melsano.Psc.Site.Controllers;

/// <summary>
/// Operations for PSC.
/// </summary>
[Route("v0/oauth")]
[ApiController]
[Authorize(AuthenticationSchemes = "OpenIddict.Validation.AspNetCore")]
public class OAuthController : BusinessController
{
    private readonly ModelConverter mc;
    private readonly ExceptionBuilder exception;

    private readonly OAuthService oauthService;
    private readonly CertificateService certificateService;
    private readonly SignatureService signatureService;
    private readonly JwsService jwsService;
    private readonly PscApplicationRepository pscApplicationRepository;
    private readonly AuthorizationService authorizationService;

    /// <summary>
    /// Constructor with injection.
    /// </summary>
    public OAuthController(BusinessService businessService, ModelConverter mc, ExceptionBuilder exception,
        OAuthService oauthService, CertificateService certificateService,
        SignatureService signatureService, JwsService jwsService,
        PscApplicationRepository pscApplicationRepository, AuthorizationService authorizationService)
        : base(businessService)
    {
        this.mc = mc;
        this.exception = exception;
         
        this.oauthService = oauthService;
        this.certificateService = certificateService;
        this.signatureService = signatureService;
        this.jwsService = jwsService;
        this.pscApplicationRepository = pscApplicationRepository;
        this.authorizationService = authorizationService;
    }

    /// <summary>
    /// Creates a new client application registry record without a certificate.
    /// </summary>
    /// <param name="data">Business data to create PSC client application registry.</param>
    /// <returns>The created PSC client application id and secret.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [AllowAnonymous]
    [RequireUncertifiedAppSignUpEnabled]
    [HttpPost("application")]
    public async Task<NewClientWithoutCertificateModel> CreateClientWithoutCertificate(NewClientWithoutCertificateData data)
    {
        (PscApplication pscApplication, string clientSecret) = 
            await pscApplicationRepository.CreateAsync(data, null, false);

        // No certificate is passed, so this record is created as an uncertified app. The returned
        // secret is only available in this response.
        return mc.ToNewClientWithoutCertificateModel(pscApplication, clientSecret);
    }

    /// <summary>
    /// Creates a new client application registry record.
    /// </summary>
    /// <param name="encodedJws">
    /// The JWS that contains the business data to create PSC client
    /// application registry and the certificate.
    /// </param>
    /// <returns>The created PSC client application id and secret.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [AllowAnonymous]
    [RequireAppSignUpEnabled]
    [HttpPost("application_cert")]
    public async Task<NewClientWithCertificateModel> CreateClientWithCertificate([FromBody]string encodedJws)
    {
        (NewClientWithCertificateData data, PKCertificate certificate) = await jwsService.GetDataFromJwsAsync(encodedJws);
        (PscApplication pscApplication, string clientSecret) = await pscApplicationRepository.CreateAsync(data, certificate, false);
        // The registration data and the certificate both come from the submitted JWS, not from
        // separate request fields.
        return mc.ToNewClientWithCertificateModel(pscApplication, clientSecret);
    }

    /// <summary>
    /// Updates a client application registry record.
    /// </summary>
    /// <param name="data">Business data to update PSC client application.</param>
    /// <returns>The updated PSC client application.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [RequireAppSignUpEnabled]
    [HttpPut("client_maintenance")]
    public async Task<ClientMaintenanceModel> UpdateClient(ClientMaintenanceData data)
    {
        // This operation is only for UNCERTIFIED apps. Uncertified apps has a subject 
        // that is their client id.

        oauthService.RequireAgentType(User, AgentTypes.Uncertified);
        string clientId = OAuthClaims.GetSubject(User);

        // The client to update is taken from the token subject, never from the request body.
        PscApplication pscApplication = await oauthService.UpdateClientAsync(data, clientId);
        return mc.ToClientMaintenanceModel(pscApplication);
    }

    /// <summary>
    /// Retrieves information about a user's certificates.
    /// </summary>
    /// <param name="data">Body with information about type and identifier used to discover the user.</param>
    /// <returns>Headers and fields for all CPF matches.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [AllowAnonymous]
    [HttpPost("user-discovery")]
    public async Task<UserCertificatesDiscoveryModel> UserDiscovery(UserCertificatesDiscoveryData data)
    {
        // Normalised before validation. Alphanumeric identifier types lose separators and are
        // uppercased, so "ab-12 c" becomes "AB12C". All other types keep digits only, so
        // "123.456.789-09" becomes "12345678909".
        data.Identifier = data.IdentifierType switch
        {
            IdentifierTypes.AuthenticationIdentifier or
            IdentifierTypes.ForeignerIdentifier or
            IdentifierTypes.VotingRegistrationDocument =>
                data.Identifier?.RemoveNonAlphanumerics().ToUpperInvariant(),
            _ => data.Identifier.RemoveNonDigits(),
        };

        // Validation runs on the normalised value. The third argument is the field name used in
        // the error.
        oauthService.EnsureValidIdentifier(data.Identifier, data.IdentifierType, "identifier");

        // The lookup receives the normalised identifier, because the assignment above writes back
        // into the same data object.
        List<Certificate> certificates = await certificateService.DiscoverUserCertificatesAsync(data);
        return mc.ToModel(certificates);
    }

    /// <summary>
    /// Retrieves information about a workstation certificate.
    /// </summary>
    /// <param name="certificateAlias">The certificate alias in certificate discovery flow.</param>
    /// <returns>Error when the certificate is not on the request params, if it doesn't exist or has expired.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [HttpGet("certificate-discovery")]
    public async Task<CertificateDiscoveryModel> CertificateDiscovery([FromQuery(Name = "certificate_alias")] string certificateAlias)
    {
        // The certificate comes from the token's claims, not from the query. Without that claim,
        // or without a matching record, null reaches the model converter.
        Guid? certificateId = OAuthClaims.GetCertificateId(User);

        Certificate certificate = certificateId == null ?
            null : await certificateService.GetCertificateByIdAsync(certificateId);

        PKCertificate pkCertificate = certificate == null ? null :
            await certificateService.GetPkCertificateAsync(certificate);

        return mc.ToModel(pkCertificate);
    }

    /// <summary>
    /// Handles all pending signature hashes.
    /// </summary>
    /// <param name="data">The request data.</param>
    /// <returns>The response to the signature request.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [HttpPost("signature")]
    public async Task<SignatureResponseModel> Signature(SignatureRequestData data)
    {
        // Only certified agents may sign. The certificate and authorization details are then read
        // from the same token's claims.
        oauthService.RequireAgentType(User, AgentTypes.Certified);

        var cclaims = new SignatureAuthorizationClaims(User);
        return await signatureService.HandleSignaturesAsync(data.Hashes, cclaims, true);
    }

    /// <summary>
    /// Starts an authorization flow through authorization code exchange.
    /// </summary>
    /// <param name="certificateId">The user certificate id used to filter the list of trusted certificates.</param>
    /// <param name="minimalPage">Minimal webpage version.</param>
    /// <param name="pageTheme">The webpage's theme.</param>
    /// <returns>
    /// Redirects to:
    ///   - The 'redirect_uri' when user has denied the authorization, with the error information.
    ///   - A URL that can be used by an external app with the 'rid' param and the redirect Url.
    /// </returns>
    /// <response code="302">Redirects to web page.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [AllowAnonymous]
    [HttpGet("authorize")]
    public async Task<IActionResult> StartAuthorizeFlow(
        [FromQuery(Name = "certificate")] Guid? certificateId,
        [FromQuery(Name = "minimal")] bool? minimalPage = null,
        [FromQuery(Name = "theme")] string pageTheme = null)
    {
        // GetOpenIddictServerRequest returns null when OpenIddict did not handle this request, so
        // such a call is rejected before anything is stored.
        var request = this.HttpContext.GetOpenIddictServerRequest() ??
            throw exception.Api(ErrorCodes.OAuthInvalidOpenIdConnectRequest);

        // A fresh id per call. The page URL carries only this id, and the OAuth parameters stay on
        // the server under it.
        Guid authorizationRequestId = Guid.NewGuid();

        var authorizationRequest = new AuthorizationRequestJsonV1(this.HttpContext, request, certificateId);

        // Saved before redirecting, so the page can load the parameters as soon as it opens with
        // the id.
        await authorizationService.SaveAuthorizationRequestParamsAsync(authorizationRequestId, authorizationRequest);
        string redirectUrl = Utils.BuildAngularAuthorizationPageUrl(authorizationRequestId, minimalPage, pageTheme);
        // LocalRedirect throws for a non-local URL, so this can only send the browser to a page of
        // this site.
        return LocalRedirect(redirectUrl);
    }

    /// <summary>
    /// Completes an authorization flow through authorization code exchange.
    /// </summary>
    /// <param name="wasDenied">Indicates if the user has denied the request.</param>
    /// <param name="consentId">Ids are separated by a '.' and one of them is the consent Id.</param>
    /// <returns>
    /// Redirects to:
    ///   - The 'redirect_uri' when user has denied the authorization, with the error information.
    ///   - The 'redirect_uri' with an authorization code which will be exchanged at the token endpoint.
    /// </returns>
    /// <response code="302">Redirects to web page.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [AllowAnonymous]
    [HttpGet("complete-authorize")]
    public async Task<IActionResult> CompleteAuthorizeFlow(
        [FromQuery]bool wasDenied,
        [FromQuery(Name = "rid")]string consentId)
    {
        OpenIddictRequest request = this.HttpContext.GetOpenIddictServerRequest() ??
            throw exception.Api(ErrorCodes.OAuthInvalidOpenIdConnectRequest);

        // A denial returns before any principal is built, so no authorization code is issued.
        if (wasDenied)
        {
            var denialUrl = await oauthService.GetDenialRedirectUrlAsync(request);
            return Redirect(denialUrl);
        }

        ClaimsPrincipal principal = await oauthService.GetAuthorizationClaimsPrincipalAsync(request, consentId);
        // Signing in with the OpenIddict server scheme makes OpenIddict issue the authorization
        // code and redirect to the client's redirect_uri.
        return SignIn(principal, OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
    }

    /// <summary>
    /// Exchange authorization for tokens.
    /// </summary>
    /// <returns>A response containing the new grants.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [AllowAnonymous]
    [HttpPost("token")]
    public async Task<IActionResult> CodeExchange()
    {
        var request = this.HttpContext.GetOpenIddictServerRequest()
            ?? throw exception.Api(ErrorCodes.OAuthInvalidOpenIdConnectRequest);

        // Only the authorization_code grant is accepted here. Client credentials have their own
        // endpoint.
        if (!request.IsAuthorizationCodeGrantType())
        {
            throw exception.Api(ErrorCodes.OAuthUnsupportedGrant);
        }

        // OpenIddict validates the submitted code and returns the principal that was stored when
        // the code was issued.
        var authenticationResult = await HttpContext.AuthenticateAsync(OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
        var principal = authenticationResult.Principal;
        var properties = OAuthClaims.GetAuthenticationPropertiesForAuthorizationFlow(principal, false);
        // The principal is signed in again with the computed properties, so OpenIddict issues the
        // tokens from it.
        return SignIn(principal, properties, OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
    }

    /// <summary>
    /// Exchange client credentials for tokens.
    /// </summary>
    /// <returns>A response containing the new grants.</returns>
    /// <response code="200">Action completed without errors.</response>
    /// <response code="400">One or more request parameters are invalid.</response>
    /// <response code="500">Server error.</response>
    [AllowAnonymous]
    [HttpPost("client_token")]
    public async Task<IActionResult> ClientCredentialsFlow()
    {
        OpenIddictRequest request = this.HttpContext.GetOpenIddictServerRequest()
            ?? throw exception.Api(ErrorCodes.OAuthInvalidOpenIdConnectRequest);

        // Only the client_credentials grant is accepted here. Authorization codes go to the token
        // endpoint.
        if (!request.IsClientCredentialsGrantType())
        {
            throw exception.Api(ErrorCodes.OAuthUnsupportedGrant);
        }

        // The principal is built from the client id alone, because no user takes part in this
        // grant.
        ClaimsPrincipal principal = await oauthService.GetClientCredentialsClaimsPrincipalAsync(request.ClientId);
        return SignIn(principal, OpenIddictServerAspNetCoreDefaults.AuthenticationScheme);
    }
}
