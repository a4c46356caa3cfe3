/*
 * Serves identification-document endpoints for matching a face against a document, reading a
 * document's model, and fetching its sensitive files. Face matching loads and authorizes both
 * references, refuses mixed subscriptions, and overrides the request subscription before handing
 * off to the document matching service. Both read endpoints load by document id. One checks view
 * permission explicitly before converting the document to a model. The other relies on the
 * reference loader's authorization before the sensitive-data service builds the file result.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Api.Bio.Subjects;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.TelreTo.Site.Controllers;

[Route("api/bio/identification-documents")]
[ApiController]
[RequireBioSessionsEnabled]
public class BioIdentificationDocumentsController : ControllerBase
{
    public BioIdentificationDocumentsController(
        BioService bioService,
        RequestContext requestContext,
        IAuthorizationService authorizationService,
        ScopedModelConverter scopedModelConverter,
        BioSensitiveDataService bioSensitiveDataService,
        BioIdentificationDocumentFaceMatchingService documentFaceMatchingService)
    {
        _bioService = bioService;
        _requestContext = requestContext;
        _authorizationService = authorizationService;
        _scopedModelConverter = scopedModelConverter;
        _bioSensitiveDataService = bioSensitiveDataService;
        _documentFaceMatchingService = documentFaceMatchingService;
    }

    [HttpPost("face-matching")]
    [RequireNormalSubscription]
    [RequirePermission(Permissions.BioManageSessions)]
    public async Task<IdentificationDocumentFaceMatchingResponse> DocumentFaceMatch(IdentificationDocumentFaceMatchingRequest request)
    {
        var face = await _bioService.LoadFaceReferenceAndAuthorizeAsync(request.Face);
        var document = await _bioService.LoadedIdentificationDocumentReferenceAndAuthorizeAsync(request.Document);

        var faceSubscriptionId = face.SubjectFaceImage?.Subject.SubscriptionId;
        // Unlike the face side, both the document and its subject may be missing. Either one being
        // null leaves the document without a subscription.
        var documentSubscriptionId = document.IdentificationDocument?.Subject?.SubscriptionId;
        // Only two known, differing subscriptions are rejected; a missing side is never compared
        // against the other.
        if (faceSubscriptionId.HasValue && documentSubscriptionId.HasValue && faceSubscriptionId != documentSubscriptionId)
        {
            throw new ApiException(ErrorCodesV2.InvalidArgument,
                $"Mixing subscriptions is not allowed. Face subscription: {faceSubscriptionId}, Document subscription: {documentSubscriptionId}");
        }

        if (faceSubscriptionId.HasValue || documentSubscriptionId.HasValue)
        {
            // The override happens before the matching call so the service works under the owning
            // subscription. When only the document has a subscription, its id is the one used.
            _requestContext.OverrideRequestSubscription(faceSubscriptionId ?? documentSubscriptionId!.Value);
        }

        return await _documentFaceMatchingService.ProcessDocumentFaceMatchAsync(face, document);
    }

    [HttpGet("{documentId}")]
    public async Task<BioSubjectIdentificationDocumentModel> GetIdentificationDocumentByDocumentId(Guid documentId)
    {
        var document = await _bioService.GetRequiredIdentificationDocumentAsync(documentId);
        // View permission is enough here, while the matching endpoint requires manage permission.
        await _authorizationService.RequirePermissionAsync(User, document, Permissions.BioViewSessions);

        return await _scopedModelConverter.ToModelAsync(document);
    }

    [HttpGet("{documentId}/files")]
    public async Task<BioSensitiveIdentificationDocumentDataModel> GetIdentificationDocumentFilesByDocumentId(Guid documentId)
    {
        // Wraps the bare id in a reference, so the same load-and-authorize path used for matching
        // also guards access to the files.
        var image = await _bioService.LoadedIdentificationDocumentReferenceAndAuthorizeAsync(
            new IdentificationDocumentReference { IdentificationDocumentId = documentId });

        return _bioSensitiveDataService.GetUrlFromIdentificationDocument(image);
    }

    private BioService _bioService;
    private RequestContext _requestContext;
    private IAuthorizationService _authorizationService;
    private ScopedModelConverter _scopedModelConverter;
    private BioSensitiveDataService _bioSensitiveDataService;
    private BioIdentificationDocumentFaceMatchingService _documentFaceMatchingService;
}
