/*
 * Exposes the HTTP endpoints of an authorization-request flow. A paired user and device approve a
 * stored request with a certificate usage session, or deny it. Anyone can read a request's status
 * and parameters. A client can start a direct flow and later exchange an approved request for a
 * sign-in. Approval and denial both delete the request's blob in the AuthorizationRequest folder.
 */
using System;
using System.Threading.Tasks;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.SecurityHeaders;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Api.AuthorizationRequest;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Classes.Json;
using Melsano.Psc.Site.Services;
using Melsano.Spa.Engine.Controllers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Psc.Site.Controllers;

/// <summary>
/// Relative templates below sit under api/authorizations, while the two templates that begin with a
/// slash ignore this prefix and are served under api/v1. ApiController binds complex parameters
/// such as ConsentData from the request body.
/// </summary>
[Route("api/authorizations")]
[ApiController]
public class AuthorizationsController : BusinessController
{
    private readonly BlobStorage blobStorage;
    private readonly OAuthService oauthService;
    private readonly CertificateUsageSessionService certificateUsageSessionService;
    private readonly RequestContext requestContext;
    private readonly ModelConverter mc;
    private readonly AuthorizationService authorizationService;
    private readonly ExceptionBuilder exception;

    /// <summary>
    /// ASP.NET Core dependency injection builds this controller, and the BusinessService is handed
    /// to the base class, which exposes it as BusinessService.
    /// </summary>
    public AuthorizationsController(
        BusinessService businessService,
        RequestContext requestContext,
        ModelConverter mc,
        BlobStorage blobStorage,
        OAuthService oauthService,
        CertificateUsageSessionService certificateUsageSessionService,
        AuthorizationService authorizationService,
        ExceptionBuilder exception) : base(businessService)
    {
        this.requestContext = requestContext;
        this.mc = mc;
        this.blobStorage = blobStorage;
        this.oauthService = oauthService;
        this.certificateUsageSessionService = certificateUsageSessionService;
        this.authorizationService = authorizationService;
        this.exception = exception;
    }


    [HttpPost("{authorizationRequestId}")]
    public async Task CreateAuthorization(Guid authorizationRequestId, ConsentData data)
    {
        // The device may come back null, so only its Id, or null, is passed on to the session
        // lookup.
        var (user, device) = await this.BusinessService.CheckUserDeviceAsync(Request, false);

        var (sessionData, ampliaSession) = await this.certificateUsageSessionService.GetAsync(
                                               data.CertificateUsageSession,
                                               device?.Id,
                                               user,
                                               true,
                                               false);

        var authorizationRequest = await this.authorizationService
                                       .GetAuthorizationRequestParamsV1Async(authorizationRequestId);

        // The request parameters are reloaded from the service rather than taken from the client,
        // then passed on with both session values and the user.
        await this.authorizationService.CreateAuthorizationAsync(authorizationRequestId,
                                                                 authorizationRequest,
                                                                 sessionData,
                                                                 ampliaSession,
                                                                 user);
        // Cleanup runs only after creation completes. If CreateAuthorizationAsync throws, the
        // session data and the request blob are both kept.
        await this.certificateUsageSessionService.DeleteSessionDataAsync(sessionData);
        await this.blobStorage.DeleteAsync(BlobStorageFolders.AuthorizationRequest, authorizationRequestId);
    }


    [HttpPost("{authorizationRequestId}/denial")]
    public async Task DenyAuthorization(Guid authorizationRequestId)
    {
        // check if user/device are paired
        var _ = await this.BusinessService.CheckUserDeviceAsync(Request, false);

        // Denial records nothing. It only removes the request blob after the pairing check passes.
        await this.blobStorage.DeleteAsync(BlobStorageFolders.AuthorizationRequest, authorizationRequestId);
    }


    [AllowAnonymous]
    [HttpGet("{authorizationRequestId}")]
    public async Task<AuthorizationStatusModel> CheckAuthorization(Guid authorizationRequestId)
    {
        // This is an anonymous polling endpoint. The authorization returned with the status is
        // discarded, so callers see only the status.
        var (status, _) = await this.authorizationService.GetAuthorizationRequestStatusAsync(authorizationRequestId);
        return this.mc.ToAuthorizationStatusModel(status);
    }


    //mobile still uses this for now, 2023-04
    [AllowAnonymous]
    [Obsolete("Old versions of the app (up to 2.0.1000, inclusive) still uses this, "
              + "eventually should be entirely replaced by GetAuthorizationRequestParamsV1 "
              + "and GetAuthorizationRequestOAuthParamsV1")]
    [HttpGet("{authorizationRequestId}/params")]
    public async Task<AuthorizationRequestJsonV0> GetAuthorizationRequestParams(Guid authorizationRequestId)
    {
        // The service's V0 JSON shape is returned as is, with no conversion and no user or device
        // check.
        var authorizationRequest
            = await this.authorizationService.GetAuthorizationRequestParamsV0Async(authorizationRequestId);

        return authorizationRequest;
    }


    [AllowAnonymous]
    [HttpGet("/api/v1/authorizations/{authorizationRequestId}/params")]
    public async Task<AuthorizationRequestParamsModel> GetAuthorizationRequestParamsV1(Guid authorizationRequestId)
    {
        // Although the action allows anonymous access, the user and device check still runs. Its
        // result is not used.
        await this.BusinessService.CheckUserDeviceAsync(Request, false);

        var authorizationRequest = await this.authorizationService
                                       .GetAuthorizationRequestParamsV1Async(authorizationRequestId);

        return this.mc.ToParamsModel(authorizationRequest);
    }


    [AllowAnonymous]
    [HttpGet("/api/v1/authorizations/{authorizationRequestId}/oauth-params")]
    public async Task<AuthorizationRequestOAuthParamsModel> GetAuthorizationRequestOAuthParamsV1(
        Guid authorizationRequestId)
    {
        // Unlike the params endpoint, no user or device check runs before these parameters are
        // returned.
        var authorizationRequest = await this.authorizationService
                                       .GetAuthorizationRequestParamsV1Async(authorizationRequestId);

        return this.mc.ToOAuthParamsModel(authorizationRequest);
    }


    [HttpPost("start")]
    public async Task<DirectAuthorizationRequestModel> StartDirectAuthorizationFlow(
        DirectAuthorizationRequestData data)
    {
        // The new request id and absolute URI are converted together with the caller's
        // GenerateQrCodeImage flag.
        var (authorizationRequestId, absoluteUri) = await this.authorizationService
                                                        .StartDirectAuthorizationFlowAsync(data);

        return this.mc.ToAuthorizationRequestModel(authorizationRequestId, absoluteUri, data.GenerateQrCodeImage);
    }


    [HttpPost("completion")]
    [ProducesResponseType(typeof(DirectAuthorizationCompletionModel), 200)]
    public async Task<IActionResult> CompleteDirectAuthorizationFlow(
        [FromForm(Name = "rid")]
        Guid authorizationRequestId,
        [FromForm(Name = "client_id")]
        string clientId,
        [FromForm(Name = "grant_type")]
        string grantType)
    {
        // The string comparison is ordinal and case-sensitive, so "Direct" or a missing field
        // (null) is rejected as an invalid parameter.
        if (grantType != "direct")
        {
            throw this.exception.Api(ErrorCodes.InvalidParameter, null);
        }

        var (status, authorization) = await this.authorizationService
                                          .GetAuthorizationRequestStatusAsync(authorizationRequestId);

        // A request that is not yet approved returns 200 with its status rather than an error, so
        // the client can keep polling.
        if (status != AuthorizationRequestStatus.Approved)
        {
            return Ok(this.mc.ToDirectAuthorizationCompletionModel(status));
        }

        //generate the principal

        var user = this.requestContext.GetUserAgent();

        // An Approved status is taken to carry an authorization with a UserId and an Application.
        // The caller must be the account that approved it.
        if (authorization!.UserId!.Value != user.Id)
        {
            throw this.exception.Api(ErrorCodes.AuthorizationDoesNotBelongToAccount, null);
        }

        // A client_id that differs from the approving application's is reported as an
        // authentication error, not as an ownership error.
        if (authorization.Application!.ClientId != clientId)
        {
            throw this.exception.Api(ErrorCodes.AuthenticationError, null);
        }

        // The principal is built from the application's client id and the request id in its
        // default hyphenated 36-character string form.
        var principal = await this.oauthService.GetAuthorizationClaimsPrincipalAsync(
                            authorization.Application.ClientId!,
                            authorizationRequestId.ToString());

        var properties = OAuthClaims.GetAuthenticationPropertiesForAuthorizationFlow(principal, true);

        // Signing in with the OpenIddict server scheme lets OpenIddict write the response, so this
        // path returns no DirectAuthorizationCompletionModel.
        return SignIn(principal, properties, "OpenIddict.Server.AspNetCore");
    }
}
