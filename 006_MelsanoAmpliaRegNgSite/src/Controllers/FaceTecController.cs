/*
 * Exposes FaceTec endpoints in two forms. Authenticated routes serve identity validation and
 * locate the order by its number. Anonymous "public" routes admit a caller only through a State
 * string that ApiSessionProvider validates. Public liveness calls take the order id and proxy
 * state from that session and forward the proxy state in the FaceTec headers. The response then
 * returns a fresh State for the client's next call. Cancellation uses a separate session type that
 * names a videoconference, and all FaceTec work is delegated to FaceTecService.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api.FaceTec;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.FaceTec.Api.Configuration;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.SessionToken;
using FaceTecSessionTokenResponse = Melsano.FaceTec.Api.SessionToken.FaceTecSessionTokenResponse;
using Melsano.FaceTec.Client;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/facetec")]
public class FaceTecController : ControllerBase
{
    private readonly FaceTecService faceTecService;
    private readonly OrderRepository orderRepository;
    private readonly ApiSessionProvider apiSessionProvider;

    public FaceTecController(
        FaceTecService faceTecService,
        OrderRepository orderRepository,
        ApiSessionProvider apiSessionProvider)
    {
        this.faceTecService = faceTecService;
        this.orderRepository = orderRepository;
        this.apiSessionProvider = apiSessionProvider;
    }

    [AllowAnonymous]
    [HttpPost("public/config")]
    public async Task<FaceTecConfigModel> GetPublicConfig(PublicFaceTecConfigRequest request)
    {
        // The returned session is discarded; the call is made only to validate request.State
        // before config is served anonymously.
        apiSessionProvider.ValidateAndGetFaceTecLiveness3dSession(request.State);

        return await faceTecService.GetConfigAsync();
    }

    /// <summary>Client should obtain the faceTec config at app startup</summary>
    [HttpGet("config")]
    public async Task<FaceTecConfigModel> GetConfig() => await faceTecService.GetConfigAsync();

    /// <summary>Usage should be limited to liveness test</summary>
    [AllowAnonymous]
    [HttpPost("public/session-token")]
    public async Task<FaceTecSessionTokenResponse> PublicSessionToken(PublicFaceTecSessionTokenRequest request)
    {
        // Same State check as the config endpoint, made before a FaceTec session token is issued
        // to an anonymous caller.
        apiSessionProvider.ValidateAndGetFaceTecLiveness3dSession(request.State);

        return await faceTecService.SessionTokenAsync(getHeaders());
    }

    /// <summary>Usage should be limited to identity validation</summary>
    [HttpPost("session-token")]
    public async Task<FaceTecSessionTokenResponse> SessionToken() => await faceTecService.SessionTokenAsync(getHeaders());

    /// <summary>Usage should be limited to liveness test</summary>
    [AllowAnonymous]
    [HttpPost("public/liveness-3d")]
    public async Task<PublicFaceTecLiveness3dResponse> PublicLiveness3d(PublicFaceTecLiveness3dRequest request)
    {
        var session = apiSessionProvider.ValidateAndGetFaceTecLiveness3dSession(request.State);
        // Both values come from the validated session, so an anonymous caller cannot choose which
        // order the liveness result is recorded against.
        var (order, proxyState) = (await orderRepository.RequiredSelectByIdAsync(session.OrderId), session.ProxyState);

        return await faceTecService.Liveness3dAsync(order, request, getHeaders(proxyState));
    }

    /// <summary>Usage should be limited to identity validation</summary>
    [HttpPost("/api/orders/{orderNumber}/liveness-3d")]
    public async Task<FaceTecLiveness3dResponse> Liveness3d(string orderNumber, FaceTecLiveness3dRequest request)
    {
        // The authenticated path has no proxy state, so the headers carry only what the incoming
        // request supplied.
        var (order, _) = (await orderRepository.RequiredSelectByNumberAsync(orderNumber), (string)null);

        return await faceTecService.Liveness3dAsync(order, request, getHeaders());
    }

    [AllowAnonymous]
    [HttpPost("public/liveness-3d/cancel")]
    public async Task PublicCancelLiveness3D(VideoconferenceLiveness3dCancellationRequest request)
    {
        // Uses the cancellation session type, not the liveness one, so a liveness State cannot be
        // replayed here.
        var session = apiSessionProvider.ValidateAndGetFaceTecLiveness3dCancellationSession(request.State);
        var videoconference = await orderRepository.SelectVideoConferenceAsync(session.VideoConferenceId);

        await faceTecService.CancelLiveness3dAsync(videoconference, request);
    }

    /// <summary>
    /// Builds FaceTec headers from the request plus the caller's remote IP, which is passed as null
    /// when the connection has no address. A non-empty session state overrides the header's
    /// SessionState; null or empty leaves the request-derived value in place.
    /// </summary>
    private FaceTecApiHeaders getHeaders(string sessionState = null)
    {
        var headers = HttpContext.Request.GetFaceTecApiHeaders(HttpContext.Connection.RemoteIpAddress?.ToString());
        if (!string.IsNullOrEmpty(sessionState))
        {
            headers.SessionState = sessionState;
        }
        return headers;
    }
}
