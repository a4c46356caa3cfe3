/*
 * Compares two face images over HTTP. Each face reference is loaded and authorized separately, and
 * the subscriptions they belong to are compared. The request's subscription is then switched to
 * theirs before the matching service is called, so matching runs in the scope of the faces' owner.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Faces;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

[Route("api/bio/faces")]
[ApiController]
[RequireBioSessionsEnabled]
public class BioFacesController
{
    public BioFacesController(BioFaceMatchingService bioFaceMatchingService, RequestContext requestContext, BioService bioService)
    {
        _bioFaceMatchingService = bioFaceMatchingService;
        _requestContext = requestContext;
        _bioService = bioService;
    }

    [HttpPost("matching")]
    [RequireNormalSubscription]
    [RequirePermission(Permissions.BioManageSessions)]
    public async Task<FaceMatchingResponse> ProcessFaceMatchingRequest(FaceMatchingRequest request)
    {
        var face1Image = await _bioService.LoadFaceReferenceAndAuthorizeAsync(request.Face1);
        var face2Image = await _bioService.LoadFaceReferenceAndAuthorizeAsync(request.Face2);

        // A face with no subject face image yields null here and is treated as belonging to no
        // subscription.
        var face1SubscriptionId = face1Image.SubjectFaceImage?.Subject.SubscriptionId;
        var face2SubscriptionId = face2Image.SubjectFaceImage?.Subject.SubscriptionId;
        // Rejects only when both sides have a subscription and they differ. For example, A with
        // null passes, but A with B throws.
        if (face1SubscriptionId.HasValue && face2SubscriptionId.HasValue && face1SubscriptionId != face2SubscriptionId)
        {
            throw new ApiException(ErrorCodesV2.InvalidArgument,
                $"Mixing subscriptions is not allowed. Face subscription: {face1SubscriptionId}, Document subscription: {face2SubscriptionId}");
        }

        if (face1SubscriptionId.HasValue || face2SubscriptionId.HasValue)
        {
            // Whichever id is present is used. When both are present they are equal, because a
            // mismatch already threw above.
            _requestContext.OverrideRequestSubscription(face1SubscriptionId ?? face2SubscriptionId!.Value);
        }

        return await _bioFaceMatchingService.MatchFacesAsync(face1Image, face2Image, true);
    }

    private BioFaceMatchingService _bioFaceMatchingService;
    private RequestContext _requestContext;
    private BioService _bioService;
}
