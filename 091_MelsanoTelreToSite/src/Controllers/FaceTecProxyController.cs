/*
 * Exposes FaceTec operations under /api/facetec for signed-in users and a raw pass-through for
 * managers. Config and session-token calls delegate to FaceTecService, with the token call
 * forwarding headers from the incoming request. Liveness and ID-scan captures go to bio session
 * services that are resolved per call. Those services receive the caller's subscription, a null
 * second argument and verificationAsync set to true. The root proxy is gated by
 * BioConfig.EnableFaceTecRootProxy and relays an arbitrary path and method through
 * IFaceTecHttpClient.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Liveness;
using Melsano.TelreTo.Site.Classes.FaceTec.Configuration;
using Melsano.TelreTo.Site.Classes.FaceTec.SessionToken;
using Microsoft.AspNetCore.Mvc;
using System.Net.Http;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.TelreTo.Site.Services.FaceTec;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Controllers
{
    [ApiController]
    [Route("/api/facetec")]
    public class FaceTecProxyController : Microsoft.AspNetCore.Mvc.ControllerBase
    {
        private IOptions<BioConfig> _bioConfig;
        private FaceTecService _faceTecService;
        private RequestContext _requestContext;
        private IFaceTecHttpClient _faceTecHttpClient;
        /// <summary>
        /// Used only to resolve the capture services inside their actions rather than injecting
        /// them through the constructor.
        /// </summary>
        private IServiceProvider _serviceProvider;

        public FaceTecProxyController(
            IOptions<BioConfig> bioConfig,
            FaceTecService faceTecService,
            RequestContext requestContext,
            IFaceTecHttpClient faceTecHttpClient,
            IServiceProvider serviceProvider)
        {
            _bioConfig = bioConfig;
            _faceTecService = faceTecService;
            _requestContext = requestContext;
            _faceTecHttpClient = faceTecHttpClient;
            _serviceProvider = serviceProvider;
        }

        [HttpGet]
        [Route("config")]
        [RequirePermission(Permissions.User)]
        public FaceTecConfigModel GetConfig()
        {
            var config = _faceTecService.GetConfig();
            return config;
        }

        [HttpGet]
        [Route("session-token")]
        [RequirePermission(Permissions.User)]
        public async Task<FaceTecSessionTokenResponse> SessionToken()
        {
            var response = await _faceTecService.GetSessionTokenAsync(Request.GetFaceTecServerApiHeaders());
            return response;
        }

        [HttpPost]
        [Route("liveness-3d")]
        [RequirePermission(Permissions.User)]
        public async Task<FaceTecLiveness3dResponse> Liveness3d(FaceTecLiveness3dRequest request)
        {
            // Resolved from the request's service provider, so it shares that request's scoped
            // services such as RequestContext.
            var bioLivenessService = _serviceProvider.GetRequiredService<BioLivenessService>();
            
            var subscription = await _requestContext.GetSubscriptionAsync();
            // The session type argument selects BioLivenessSession. The null argument is passed as
            // it stands, and the response object is returned to the client unchanged.
            var response = await bioLivenessService.ProcessFaceTecCaptureAsync<BioLivenessSession>(
                subscription, null, request, verificationAsync: true);
            return response;
        }

        [HttpPost]
        [Route("idscan-only")]
        [RequirePermission(Permissions.User)]
        public async Task<FaceTecIdScanOnlyResponse> IdScanOnly(FaceTecIdScanOnlyRequest request)
        {
            var bioIdentificationDocumentCaptureService = _serviceProvider.GetRequiredService<BioIdentificationDocumentCaptureService>();
            
            var subscription = await _requestContext.GetSubscriptionAsync();
            var response = await bioIdentificationDocumentCaptureService.ProcessFaceTecIdScanOnlyAsync(
                subscription, null, request, verificationAsync: true);
            return response;
        }

        /// <summary>
        /// No HTTP verb attribute is set, so any method is accepted, and the catch-all {**path}
        /// keeps slashes, so rp/a/b forwards path "a/b".
        /// </summary>
        [Route("rp/{**path}")]
        [RequirePermission(Permissions.Manage, true)]
        public async Task<IActionResult> RootProxy(string path)
        {
            // When the flag is off, the request gets a 422 and nothing is sent upstream.
            if (!_bioConfig.Value.EnableFaceTecRootProxy)
                return UnprocessableEntity("FaceTec root proxy not enabled");
            
            // The whole body is read as text and re-sent, so an empty body forwards as an empty
            // string.
            var requestBodyText = await new StreamReader(Request.Body).ReadToEndAsync();
            // The incoming method is reused, so a DELETE here becomes a DELETE upstream, sent with
            // headers taken from the request context.
            var apiRequest = _faceTecHttpClient.CreateApiRequest(
                new HttpMethod(Request.Method), path, _requestContext.GetFaceTecApiHeaders(true), requestBodyText);

            var apiResponse = await _faceTecHttpClient.SendAsync(apiRequest);
            var apiResponseText = await apiResponse.Content.ReadAsStringAsync();
            
            // The upstream status code, body text and content type are copied back to the caller.
            // If the upstream reply has no Content-Type, ContentType is null.
            return new ContentResult()
            {
                StatusCode = (int)apiResponse.StatusCode, 
                Content = apiResponseText,
                ContentType = apiResponse.Content.Headers.ContentType?.ToString(),
            };
        }
    }
}
