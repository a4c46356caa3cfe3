/*
 * Exposes the FaceTec endpoints under /api/facetec, each guarded by the FaceTecAccess permission,
 * and hands every call straight to FaceTecService. The session-token, Liveness 3D and ID-scan
 * actions forward the FaceTec server API headers read from the incoming request, which carry the
 * client's session state into the service. The configuration and Liveness 2D actions pass no
 * headers. Responses go back exactly as the service produces them, so suppression, session state
 * and any database recording are decided there and not in the controller.
 */
using Melsano.FaceTec.Api.Configuration;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.SessionToken;
using Melsano.FaceTec.Client;
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers
{
    [ApiController]
    [Route("/api/facetec")]
    public class FaceTecController : Controller
    {
        private readonly FaceTecService faceTecService;

        private readonly RequestContext requestContext;

        public FaceTecController(FaceTecService faceTecService, RequestContext requestContext)
        {
            this.faceTecService = faceTecService;
            this.requestContext = requestContext;
        }

        [RequirePermission(Permissions.FaceTecAccess)]
        [HttpGet("config")]
        public Task<FaceTecConfigModel> GetConfig()
        {
            return faceTecService.GetConfigAsync();
        }

        [RequirePermission(Permissions.FaceTecAccess)]
        [HttpGet("session-token")]
        public async Task<FaceTecSessionTokenResponse> SessionToken()
        {
            return await faceTecService.SessionTokenAsync(getFaceTecServerApiHeaders());
        }

        [RequirePermission(Permissions.FaceTecAccess)]
        [HttpPost("liveness-3d")]
        public async Task<FaceTecLiveness3dServerResponse> Liveness3d(FaceTecLiveness3dRequest request)
        {
            return await faceTecService.Liveness3dAsync(request, getFaceTecServerApiHeaders());
        }

        [RequirePermission(Permissions.FaceTecAccess)]
        [HttpPost("liveness-2d")]
        public async Task<FaceTecLiveness2dResponse> Liveness2d(FaceTecLiveness2dRequest request)
        {
            return await faceTecService.Liveness2dAsync(request);
        }

        [RequirePermission(Permissions.FaceTecAccess)]
        [HttpPost("idscan-only")]
        public async Task<FaceTecIdScanServerResponse> IdScanOnly(FaceTecIdScanExtendedRequest request)
        {
            return await faceTecService.IdScanOnlyAsync(request, getFaceTecServerApiHeaders());
        }

        /// <summary>
        /// Shared by the three header-forwarding actions; the headers are read through an extension
        /// on the current HttpRequest, called with a null argument.
        /// </summary>
        private FaceTecApiHeaders getFaceTecServerApiHeaders()
        {
            return this.Request.GetFaceTecServerApiHeaders(null);
        }
    }
}
