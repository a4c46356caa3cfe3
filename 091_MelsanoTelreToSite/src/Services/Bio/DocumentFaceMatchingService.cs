/*
 * Matches a subject's face against an identity document's face and records the result as a
 * matching session. The provider follows from the inputs: a document face crop plus a face map
 * gives FaceTec 3d-2d, a face crop alone gives FaceTec 2d-2d, and no face crop gives the FortFace
 * backoffice path. After the files are validated, the method creates a session, stores whichever
 * images the session does not already own, and passes the session to the chosen provider service.
 * It then reads the session's result to set the end date and the success or failure, and saves.
 */
using RT.Comb;
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Makes a 2d-2d or 3d-2d face matching between a subject face and an identification document face.
/// </summary>
public class DocumentFaceMatchingService
{
    IOptions<BioConfig> bioConfig;
    IOptions<FortFaceConfig> fortFaceConfig;
    ICombProvider combProvider;
    ITimeProvider timeProvider;
    RequestContext requestContext;
    BioSessionsRepository bioSessionsRepository;
    AppDbContext dbContext;
    FortFaceService fortFaceService;
    FaceTecService faceTecService;
    BioService bioService;

    public DocumentFaceMatchingService(
        IOptions<BioConfig> bioConfig,
        IOptions<FortFaceConfig> fortFaceConfig,
        ICombProvider combProvider,
        ITimeProvider timeProvider,
        RequestContext requestContext,
        BioSessionsRepository bioSessionsRepository,
        AppDbContext dbContext,
        FortFaceService fortFaceService,
        FaceTecService faceTecService,
        BioService bioService)
    {
        this.bioConfig = bioConfig;
        this.fortFaceConfig = fortFaceConfig;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.requestContext = requestContext;
        this.bioSessionsRepository = bioSessionsRepository;
        this.dbContext = dbContext;
        this.fortFaceService = fortFaceService;
        this.faceTecService = faceTecService;
        this.bioService = bioService;
    }

    /// <summary>
    /// Returns the new session id with its failure, which stays null only when the match level
    /// reaches the threshold and no provider failure was set.
    /// </summary>
    public async Task<IdentificationDocumentFaceMatchingResponse> ProcessDocumentFaceMatchAsync(
        LoadedFaceReference face,
        LoadedIdentificationDocumentReference document)
    {
        // The null-forgiving access on the next line relies on this call having established a
        // request subscription.
        requestContext.EnsureNormalSubscriptionSpecified();

        var subId = requestContext.RequestSubscription!.Value.NormalSubscriptionId;

        // The face image type is checked before any session is created, so an unsupported image
        // stops the request before anything is stored.
        bioService.EnsureImageMimeTypeSupported(face.Image.ContentType.ToLower());

        Api.BlobModel documentBlob;

        IdentificationDocumentFaceMatchingProviders provider;
        // A face map only matters when the document has a face crop; without a crop, FortFace is
        // used even if a face map is present.
        if (document.StorageData.FaceCropImage != null)
        {
            provider = face.FaceMapBytes != null
                ? IdentificationDocumentFaceMatchingProviders.FaceTecMatch3d2d
                : IdentificationDocumentFaceMatchingProviders.FaceTecMatch2d2d;
            documentBlob = document.StorageData.FaceCropImage;
        }
        else
        {
            provider = IdentificationDocumentFaceMatchingProviders.FortFaceBackofficeDocument;

            // The FortFace path is the only one that needs FortFace configuration; the FaceTec
            // paths skip this check.
            if (!fortFaceConfig.Value.IsConfigured())
                throw new ApiException(ErrorCodesV2.FaceMatchFortfaceRequired, "Fortface provider is required for this operation but is not enabled");

            // In this branch the face crop is null, so the image falls back to FrontImage, then
            // File, and the request fails if neither is present.
            documentBlob = document.StorageData.FaceCropImage ?? document.StorageData.FrontImage ?? document.StorageData.File
                ?? throw new ApiException(ErrorCodesV2.FaceMatchNoFaceCropWithoutOtherImage, "Provided document does not contain a valid file");
        }

        // Only the FortFace path also accepts PDF documents; the FaceTec paths get an empty extra
        // list.
        bioService.EnsureDocumentMimeTypeSupported(documentBlob.ContentType.ToLower(), provider == IdentificationDocumentFaceMatchingProviders.FortFaceBackofficeDocument ? new List<string>(1) { "application/pdf" } : new List<string>());

        var matchType = getMatchType(provider);

        // The threshold follows the match type, not the provider: FortFace and FaceTec 2d-2d both
        // use DocumentFaceMatch2d2dMinMatchLevel.
        int minMatchLevel;
        if (matchType == FaceMatchingTypes.Match2d2d)
            minMatchLevel = bioConfig.Value.DocumentFaceMatch2d2dMinMatchLevel;
        else if (matchType == FaceMatchingTypes.Match3d2d)
            minMatchLevel = bioConfig.Value.DocumentFaceMatch3d2dMinMatchLevel;
        else
            throw new NotImplementedException();

        // The session stores the threshold used here, so a later configuration change does not
        // alter how this session was judged.
        var session = await createDocumentFaceMatchingSessionAsync(face, document, subId, provider, minMatchLevel);

        // store the document image if the session doesn't own the document
        if (document.IdentificationDocument == null)
        {
            await bioSessionsRepository.StoreDataBlobV1Async(session, BioSessionDataBlobTypes.IdentificationDocumentImage, documentBlob.Content, documentBlob.ContentType);
        }

        // store the face image if the session doesn't own the face
        if (face.SubjectFaceImage == null)
        {
            await bioSessionsRepository.StoreDataBlobV1Async(session, BioSessionDataBlobTypes.FaceImage, face.Image.Content, face.Image.ContentType);
        }

        // The provider services receive the tracked session, and the checks below read its Failure
        // and ResultMatchLevel once the call returns.
        switch (session.Provider)
        {
            case IdentificationDocumentFaceMatchingProviders.FortFaceBackofficeDocument:
                await fortFaceService.ProcessDocumentFaceMatchAsync(session, face.Image, documentBlob);
                break;
            case IdentificationDocumentFaceMatchingProviders.FaceTecMatch2d2d:
                await faceTecService.ProcessDocumentFaceMatch2d2dAsync(session, face.Image, documentBlob);
                break;
            case IdentificationDocumentFaceMatchingProviders.FaceTecMatch3d2d:
                // FaceMapBytes is non-null here, because this provider is chosen only when it is
                // present.
                await faceTecService.ProcessDocumentFaceMatch3d2dAsync(session, face.FaceMapBytes, documentBlob);
                break;
            default:
                throw new NotImplementedException();
        }

        session.DateEnded = timeProvider.Now;

        // A failure set by the provider is kept as it is. Otherwise, with a threshold of 5, a
        // level of 7 succeeds, a level of 3 gives FaceMatchingFailed and a level of 0 gives
        // NoMatchObtained.
        if (!session.Failure.HasValue)
        {
            if (session.ResultMatchLevel >= minMatchLevel)
            {
                session.Success = true;
            }
            else
            {
                session.Failure = session.ResultMatchLevel > 0
                    ? DocumentFaceMatchingFailures.FaceMatchingFailed
                    : DocumentFaceMatchingFailures.NoMatchObtained;
            }
        }

        // This save persists the end date and outcome that were set on the tracked session after
        // the provider call.
        await dbContext.SaveChangesAsync();

        return new IdentificationDocumentFaceMatchingResponse
        {
            SessionId = session.Id,
            Failure = session.Failure
        };
    }

    /// <summary>
    /// Links the session to the document and face image only when the caller already owns them;
    /// when those are null, the raw images are stored as blobs instead.
    /// </summary>
    private async Task<BioIdentificationDocumentFaceMatchingSession> createDocumentFaceMatchingSessionAsync(
        LoadedFaceReference face,
        LoadedIdentificationDocumentReference document,
        Guid subId,
        IdentificationDocumentFaceMatchingProviders provider,
        int minMatchLevel)
    {
        var bioSession = new BioIdentificationDocumentFaceMatchingSession
        {
            Id = combProvider.Create(),
            InteractionMethod = BioSessionInteractionMethods.PageRedirection,
            PlatformPreference = BioSessionPlatformPreferences.Web,
            DateCreated = timeProvider.Now,
            DateStarted = timeProvider.Now,
            MatchFaceToDocument = true,
            SubscriptionId = subId,
            Provider = provider,
            IdentificationDocument = document.IdentificationDocument,
            // FaceMap only relevant for 3d-2d matching
            FaceMap = provider == IdentificationDocumentFaceMatchingProviders.FaceTecMatch3d2d ? face.FaceMap : null,
            SubjectFaceImage = face.SubjectFaceImage,
            MinMatchLevel = minMatchLevel,
        };

        await bioSessionsRepository.AddSessionAsync(bioSession);

        return bioSession;
    }

    /// <summary>
    /// Maps each provider to the dimensionality of its comparison, which selects the threshold; an
    /// unknown provider throws.
    /// </summary>
    private static FaceMatchingTypes getMatchType(IdentificationDocumentFaceMatchingProviders provider)
    {
        return provider switch
        {
            IdentificationDocumentFaceMatchingProviders.FortFaceBackofficeDocument => FaceMatchingTypes.Match2d2d,
            IdentificationDocumentFaceMatchingProviders.FaceTecMatch2d2d => FaceMatchingTypes.Match2d2d,
            IdentificationDocumentFaceMatchingProviders.FaceTecMatch3d2d => FaceMatchingTypes.Match3d2d,
            _ => throw new NotImplementedException(),
        };
    }
}
