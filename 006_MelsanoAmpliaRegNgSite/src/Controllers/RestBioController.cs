/*
 * Drives the RestBio biometric flows for an order by resolving the order from the caller's
 * credentials and handing it to AppRestBioService. Anonymous endpoints carry a State token that
 * ApiSessionProvider validates as one specific session kind. That session yields an order or
 * videoconference id, which is then loaded from OrderRepository. Signed-in endpoints instead get
 * the order through OrderService with the user and GerirCertificado, and the issuer endpoint reads
 * the order id from the issuer session. The pre-validation endpoints also run an OrderService step
 * check before any biometric work.
 */
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.RestBio;
using Melsano.AmpliaRegNg.Api.VideoConference;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/rest-bio")]
public class RestBioController : BusinessController
{
    private readonly AppRestBioService restBioService;
    private readonly OrderRepository orderRepository;
    private readonly ApiSessionProvider apiSessionProvider;
    private readonly IAuthorizationService authorizationService;
    private readonly OrderService orderService;

    public RestBioController(AppRestBioService restBioService, OrderRepository orderRepository, ApiSessionProvider apiSessionProvider, IAuthorizationService authorizationService, OrderService orderService, BusinessService businessService) : base(businessService)
    {
        this.restBioService = restBioService;
        this.orderRepository = orderRepository;
        this.apiSessionProvider = apiSessionProvider;
        this.authorizationService = authorizationService;
        this.orderService = orderService;
    }

    /// <summary>
    /// Endpoint para cancelamento da biometria RestBio
    /// </summary>
    [AllowAnonymous]
    [HttpPost("public/liveness-3d/cancel")]
    public async Task PublicCancelLiveness3D(VideoconferenceLiveness3dCancellationRequest request)
    {
        // The cancellation session carries a videoconference id rather than an order id, so the
        // video conference is loaded directly.
        var session = apiSessionProvider.ValidateAndGetBioClientLiveness3dCancellationSession(request.State);

        var vc = await this.orderRepository.SelectVideoConferenceAsync(session.VideoconferenceId);

        await restBioService.CancelLiveness3dAsync(vc, request);
    }

    /// <summary>
    /// Endpoint para execução da biometria RestBio
    /// </summary>
    [AllowAnonymous]
    [HttpPost("public/start")]
    public async Task<RestBioStartResponse> PublicStart(RestBioPublicStartRequest request)
    {
        // Calls the same StartAsync as the signed-in Start endpoint, but here the order comes from
        // a validated public liveness session instead of a user permission check.
        var session = apiSessionProvider.ValidateAndGetBioClientPublicLiveness3dSession(request.State);

        var order = await this.orderRepository.RequiredSelectByIdAsync(session.OrderId);

        return await restBioService.StartAsync(order);
    }

    [AllowAnonymous]
    [HttpPost("pre-validation/start")]
    public async Task<PreValidationStartResponse> PreValidationStart(RestBioPublicStartRequest request)
    {
        // Pre-validation start accepts the session produced after OTP success, and the step check
        // below receives the raw State alongside the loaded order.
        var session = apiSessionProvider.ValidateAndGetOtpSuccessSession(request.State);
        var order = await orderRepository.RequiredSelectByIdAsync(session.OrderId);

        orderService.EnsureValidPreValidationLivenessStep(order, request.State);

        return await restBioService.StartPreValidationEnrollmentAsync(order);
    }

    [AllowAnonymous]
    [HttpPost("pre-validation/complete")]
    public async Task<PreValidationLivenessCompleteResponse> PreValidationComplete(RestBioCompleteRequest request)
    {
        // Completion expects a different session kind from start, and that session supplies the
        // LivenessSessionId passed to the service with the request.
        var session = apiSessionProvider.ValidateAndGetPreValidationLiveness3dSession(request.State);
        var order = await orderRepository.RequiredSelectByIdAsync(session.OrderId);

        return await restBioService.CompletePreValidationEnrollmentAsync(order, session.LivenessSessionId, request);
    }

    [AllowAnonymous]
    [HttpPost("pre-validation/document")]
    public async Task<SubmitPreValidationDocumentResponse> SubmitPreValidationDocument(SubmitPreValidationDocumentRequest request)
    {
        var session = apiSessionProvider.ValidateAndGetOtpSuccessSession(request.State);
        var order = await orderRepository.RequiredSelectByIdAsync(session.OrderId);

        // The document endpoints share the OTP success session and the document step check,
        // whereas pre-validation start uses the liveness step check.
        orderService.EnsureValidPreValidationDocumentStep(order, request.State);

        return await restBioService.SubmitPreValidationDocumentAsync(order, request);
    }

    [AllowAnonymous]
    [HttpPost("pre-validation/document/reusable")]
    public async Task<FindPreValidationReusableDocumentResponse> FindPreValidationReusableDocument(FindPreValidationReusableDocumentRequest request)
    {
        var session = apiSessionProvider.ValidateAndGetOtpSuccessSession(request.State);
        var order = await orderRepository.RequiredSelectByIdAsync(session.OrderId);

        orderService.EnsureValidPreValidationDocumentStep(order, request.State);

        return await restBioService.FindPreValidationReusableDocumentAsync(order);
    }

    [AllowAnonymous]
    [HttpPost("pre-validation/document/reuse")]
    public async Task<SubmitPreValidationDocumentResponse> ReusePreValidationDocument(ReusePreValidationDocumentRequest request)
    {
        var session = apiSessionProvider.ValidateAndGetOtpSuccessSession(request.State);
        // Two tokens are validated here. State identifies the order, while ReuseState must be a
        // reusable document session, and that session, not the request, is what the service
        // reuses.
        var reuseSession = apiSessionProvider.ValidateAndGetPreValidationReusableDocumentSession(request.ReuseState);
        var order = await orderRepository.RequiredSelectByIdAsync(session.OrderId);

        orderService.EnsureValidPreValidationDocumentStep(order, request.State);

        return await restBioService.ReusePreValidationDocumentAsync(order, reuseSession);
    }

    [HttpPost("start")]
    public async Task<RestBioStartResponse> Start(RestBioStartRequest request)
    {
        // Passes the order number, the signed-in User and GerirCertificado to OrderService, which
        // returns the order used to start the session.
        var order = await orderService.GetAndValidateCanUpdateOrderAsync(request.OrderNumber, User, Permissions.GerirCertificado);

        return await restBioService.StartAsync(order);
    }

    [HttpPost("orders/{orderNumber}/video-conference/face-authentication")]
    public async Task<VideoConferenceFaceAuthenticationResponse> AuthenticateVideoConferenceFace(string orderNumber)
    {
        var order = await orderService.GetAndValidateCanUpdateOrderAsync(orderNumber, User, Permissions.GerirCertificado);

        return await restBioService.AuthenticateVideoConferenceFaceAsync(order);
    }

    [AllowAnonymous]
    [HttpPost("complete")]
    public async Task<RestBioCompleteResponse> Complete(RestBioCompleteRequest request)
    {
        // The order comes from the validated bio client liveness session, so completing needs no
        // signed-in user.
        var session = apiSessionProvider.ValidateAndGetBioClientLiveness3dSession(request.State);
        var order = await orderRepository.RequiredSelectByIdAsync(session.OrderId);

        return await restBioService.CompleteAsync(order, request);
    }

    [HasIssuerSession]
    [HttpPost("issuer/video-identification/start")]
    public async Task<RestBioStartResponse> StartVideoIdentification()
    {
        // The issuer session must carry an order id; without one the request fails with
        // SessionNotAuthorized before any lookup.
        var orderId = User.GetOrderId() ?? throw new ApiException(ErrorCodes.SessionNotAuthorized, "Issuer token is not valid");

        var order = await orderRepository.RequiredSelectByIdAsync(orderId);
        // The session check runs against the loaded order before the video identification session
        // is started.
        orderService.ValidateVideoIdentificationIssuerSession(order, true);

        return await restBioService.StartVideoIdentificationAsync(order);
    }

    [AllowAnonymous]
    [HttpPost("issuer/video-identification/complete")]
    public async Task<RestBioCompleteVideoIdentificationResponse> CompleteVideoIdentification(RestBioCompleteRequest request)
    {
        // Completion is anonymous and relies on the video identification session token instead of
        // the issuer session used to start it.
        var session = this.apiSessionProvider.ValidateAndGetVideoIdentificationSession(request.State);
        var order = await orderRepository.RequiredSelectByIdAsync(session.OrderId);

        return await restBioService.CompleteVideoIdentificationAsync(order, request);
    }
}
