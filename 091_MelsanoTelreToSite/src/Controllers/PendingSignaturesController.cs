/*
 * Serves one pending remote signature, found by the token in the route, to a client that reads
 * what to sign, submits a certificate and then submits the signature. Each action first loads the
 * state entity through RemoteSignatureStateService.GetAsync and then reads or updates that same
 * entity. The controller does not order the three calls itself; Get only refuses a state that has
 * no hash yet.
 */
using System.Threading.Tasks;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.PendingSignature;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;

namespace Melsano.TelreTo.Site.Controllers;

[ApiController]
[Route("Api/PendingSignatures")]
[AllowAnonymous]
[EnableCors("AllowAll")]
public class PendingSignaturesController : ControllerBase
{
    private readonly RemoteSignatureStateService signatureStateService;
    private readonly RequestContext requestContext;

    public PendingSignaturesController(RemoteSignatureStateService signatureStateService,
        RequestContext requestContext)
    {
        this.signatureStateService = signatureStateService;
        this.requestContext = requestContext;
    }


    [HttpGet("{token}")]
    public async Task<GetPendingSignatureResponse> Get(string token)
    {
        var stateEntity = await signatureStateService.GetAsync(token);

        // A state without a hash has nothing to sign, so it is rejected as an invalid request, and
        // the message tells the caller to pass the certificate thumbprint when starting the
        // signature.
        if (stateEntity.ToSignHash == null)
        {
            throw new ApiException(ErrorCodesV2.INVALID_REQUEST,
                "The signing certificate must be given -- HINT: make sure the `certificateThumbprint` argument is filled when calling `signWithTelreTo()`");
        }

        // Certificate may be null, giving a null thumbprint, while ToSignHash is known to be set
        // here.
        var response = new GetPendingSignatureResponse
        {
            CertificateThumbprint = stateEntity.Certificate?.ThumbprintSha256,
            DigestAlgorithmOid = stateEntity.DigestAlgorithm.Oid,
            ToSignHash = stateEntity.ToSignHash
        };

        return response;
    }

    [HttpPost("{token}/Certificate")]
    public async Task<PostPendingSignatureCertificateResponse> SubmitCertificate(string token,
        PostPendingSignatureCertificateRequest request)
    {
        var stateEntity = await signatureStateService.GetAsync(token);

        // Switches the request's subscription to the one stored with the state before submitting,
        // so the service runs under that subscription rather than whatever the incoming request
        // resolved to.
        requestContext.OverrideRequestSubscription(stateEntity.SubscriptionSpecifier);

        await signatureStateService.SubmitCertificateAsync(stateEntity, request.Certificate);

        // Read after SubmitCertificateAsync, so the hash returned is whatever that call left on
        // the entity.
        return new PostPendingSignatureCertificateResponse
        {
            ToSignHash = stateEntity.ToSignHash,
            DigestAlgorithmOid = stateEntity.DigestAlgorithm.Oid
        };
    }

    [HttpPost("{token}")]
    [SwaggerResponse(StatusCodes.Status204NoContent)]
    public async Task<IActionResult> SetSignature(string token, PostPendingSignatureRequest request)
    {
        var stateEntity = await signatureStateService.GetAsync(token);

        await signatureStateService.SetSignatureAsync(stateEntity, request.Signature);

        // Answers 204 with no body, as the Swagger attribute declares.
        return NoContent();
    }
}
