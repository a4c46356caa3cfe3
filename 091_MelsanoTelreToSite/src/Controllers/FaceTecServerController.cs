using Melsano.FaceTec.Api;
using Melsano.FaceTec.Api.Configuration;
using Melsano.FaceTec.Api.Enroll;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.Match;
using Melsano.FaceTec.Api.SessionToken;
using Melsano.FaceTec.Client;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FaceTec.Processors;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers;

/// <summary>
/// Controller for the FaceTec Server Side SDK
/// </summary>
[Route("/api/facetec")]
[ApiController]
public class FaceTecServerController : ControllerBase
{
    /// <summary>
    /// The controller relays FaceTec SDK calls; all endpoints require full permission.
    /// </summary>
    private FaceTecService faceTecService;
    private RequestContext requestContext;

    /// <summary>
    /// Processors are lazy so that each request builds only the one processor its endpoint uses.
    /// </summary>
    private Lazy<FaceTecLiveness3dProcessor> liveness3dProcessor;
    private Lazy<FaceTecEnrollment3dProcessor> enrollment3dProcessor;
    private Lazy<FaceTecMatch3d3dProcessor> match3d3dProcessor;
    private Lazy<FaceTecIdScanOnlyProcessor> idScanOnlyProcessor;
    private Lazy<FaceTecMatch3d2dIdScanProcessor> match3d2dIdScanProcessor;

    public FaceTecServerController(
        FaceTecService faceTecService,
        RequestContext requestContext,
        Lazy<FaceTecLiveness3dProcessor> liveness3dProcessor,
        Lazy<FaceTecEnrollment3dProcessor> enrollment3dProcessor,
        Lazy<FaceTecMatch3d3dProcessor> match3d3dProcessor,
        Lazy<FaceTecIdScanOnlyProcessor> idScanOnlyProcessor,
        Lazy<FaceTecMatch3d2dIdScanProcessor> match3d2dIdScanProcessor)
    {
        this.faceTecService = faceTecService;
        this.requestContext = requestContext;

        this.liveness3dProcessor = liveness3dProcessor;
        this.enrollment3dProcessor = enrollment3dProcessor;
        this.match3d3dProcessor = match3d3dProcessor;
        this.idScanOnlyProcessor = idScanOnlyProcessor;
        this.match3d2dIdScanProcessor = match3d2dIdScanProcessor;
    }

    /// <summary>
    /// Returns the FaceTec configuration, to be consumed by the JS FaceTec client SDK
    /// </summary>
    /// <returns>FaceTec configuration</returns>
    [RequirePermission(Permissions.Full, false)]
    [HttpGet("config")]
    public FaceTecConfigModel GetConfig()
    {
        return faceTecService.GetConfig();
    }

    /// <summary>
    /// Gets a session token for the FaceTec JS SDK
    /// </summary>
    [RequirePermission(Permissions.Full, false)]
    [HttpGet("session-token")]
    public async Task<FaceTecSessionTokenResponse> SessionToken()
    {
        // The headers received from the client are passed through to the face-verification server.
        return await faceTecService.GetSessionTokenAsync(getFaceTecServerApiHeaders());
    }

    /// <summary>
    /// Sends a liveness check request to FaceTec API.
    /// </summary>
    [RequirePermission(Permissions.Full, false)]
    [HttpPost("liveness-3d")]
    public async Task<FaceTecLiveness3dResponse> Liveness3d(FaceTecLiveness3dRequest request)
    {
        var processor = liveness3dProcessor.Value;

        // bioApiSession is null on every endpoint here, so these calls are never tied to a bio API
        // session.
        var response = await processor.ProcessRequestAsync(new FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecLiveness3dRequest, FaceTecLiveness3dResponse>(
            subscription: await getRequestSubscriptionAsync(),
            request: request,
            clientRequestHeaders: getFaceTecServerApiHeaders(),
            bioApiSession: null
        ));

        return response;
    }

    /// <summary>
    /// Sends an enrollment 3d request to FaceTec API.
    /// The user's biometric data will be enrolled into a FaceTec 3D database.
    /// </summary>
    [RequirePermission(Permissions.Full, false)]
    [HttpPost("enrollment-3d")]
    public async Task<FaceTecEnrollment3dResponse> Enrollment3d(FaceTecEnrollment3dRequest request)
    {
        var processor = enrollment3dProcessor.Value;

        // Enrollment shares the liveness server response type, as the generic argument shows.
        var response = await processor.ProcessRequestAsync(new FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecEnrollment3dRequest, FaceTecEnrollment3dResponse>(
            subscription: await getRequestSubscriptionAsync(),
            request: request,
            clientRequestHeaders: getFaceTecServerApiHeaders(),
            bioApiSession: null
        ));

        return response;
    }

    /// <summary>
    /// Sends a match three to three request to FaceTec API. <br />
    /// A 3d-3d request can optionally determine if the user is alive and verified and can also store the matched face map.
    /// </summary>
    // This request gets the facemap from client and validates liveness and/or performs 3d-3d matching
    // https://dev.facetec.com/#/api-match-3d3d
    [RequirePermission(Permissions.Full, false)]
    [HttpPost("match-3d-3d")]
    public async Task<FaceTecMatch3d3dResponse> Match3d3d(FaceTecMatch3d3dRequest request)
    {
        var processor = match3d3dProcessor.Value;

        // Match endpoints use the 3d context, which adds the face maps to match, the previous one
        // and the new one.
        var response = await processor.ProcessRequestAsync(new FaceTecMatch3dRequestContext<FaceTecServerLiveness3dResponse, FaceTecMatch3d3dRequest, FaceTecMatch3d3dResponse>(
            subscription: await getRequestSubscriptionAsync(),
            request: request,
            clientRequestHeaders: getFaceTecServerApiHeaders(),
            bioApiSession: null
        ));

        return response;
    }

    /// <summary>
    /// Sends an liveness 2d request to FaceTec API. <br />
    /// A 2d-2d request can optionally determine if the user is alive and verified and can also store the matched face image if <see cref="Subscription.StoreFaceTecBiometricData" />
    /// is enabled in the session subscription
    /// </summary>
    // This request gets the audit trail image from the client side and validates liveness and/or performs 2d-2d matching
    // https://dev.facetec.com/#/api-liveness-2d
    [RequirePermission(Permissions.Full, false)]
    [HttpPost("liveness-2d")]
    public async Task<FaceTecLiveness2dResponse> Liveness2d(FaceTecLiveness2dRequest request)
    {
        // Liveness 2d goes straight to the service without a processor or request context, so no
        // subscription is looked up here.
        var response = await faceTecService.ProcessLiveness2dAsync(request);

        return response;
    }

    /// <summary>
    /// Sends an IdScan only request to FaceTec API
    /// </summary>
    [RequirePermission(Permissions.Full, false)]
    [HttpPost("idscan-only")]
    public async Task<FaceTecIdScanOnlyResponse> IdScanOnly(FaceTecIdScanOnlyRequest request)
    {
        var processor = idScanOnlyProcessor.Value;

        var response = await processor.ProcessRequestAsync(new FaceTecRequestContext<FaceTecServerIdScanOnlyResponse, FaceTecIdScanOnlyRequest, FaceTecIdScanOnlyResponse>(
            subscription: await getRequestSubscriptionAsync(),
            request: request,
            clientRequestHeaders: getFaceTecServerApiHeaders(),
            bioApiSession: null
        ));

        return response;
    }

    /// <summary>
    /// Sends a 3d-2d request with their IdScan to FaceTec API. <see cref="FaceTecMatch3d2dIdScanRequest.DocumentNumber">DocumentNumber</see> is required. <br />
    /// This request gets the audit trail image and the face map from the client side and validates liveness and/or performs a 3d-2d matching
    /// </summary>
    // https://dev.facetec.com/#/api-match-3d2d-idscan
    [RequirePermission(Permissions.Full, false)]
    [HttpPost("match-3d-2d-idscan")]
    public async Task<FaceTecMatch3d2dIdScanResponse> Match3d2dIdScan(FaceTecMatch3d2dIdScanRequest request)
    {
        var processor = match3d2dIdScanProcessor.Value;

        // The 3d-2d ID-scan endpoint uses the 3d context and its own server response type.
        var response = await processor.ProcessRequestAsync(new FaceTecMatch3dRequestContext<FaceTecServerMatch3d2dIdScanResponse, FaceTecMatch3d2dIdScanRequest, FaceTecMatch3d2dIdScanResponse>(
            subscription: await getRequestSubscriptionAsync(),
            request: request,
            clientRequestHeaders: getFaceTecServerApiHeaders(),
            bioApiSession: null
        ));

        return response;
    }

    private FaceTecApiHeaders getFaceTecServerApiHeaders()
    {
        return Request.GetFaceTecServerApiHeaders();
    }

    /// <summary>
    /// The subscription is fetched per request, and its StoreFaceTecBiometricData flag later
    /// decides whether biometric data is kept.
    /// </summary>
    private async Task<Subscription> getRequestSubscriptionAsync()
    {
        return await requestContext.GetSubscriptionAsync();
    }
}
