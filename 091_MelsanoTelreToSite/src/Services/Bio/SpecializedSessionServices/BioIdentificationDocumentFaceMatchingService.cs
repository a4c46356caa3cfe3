/*
 * Runs a single face-to-identification-document match for an API request and records it as a
 * session. A provider is chosen from what the inputs carry: FaceTec 3D-2D when the face has map
 * bytes and the document has a face crop, FaceTec 2D-2D with only the face crop, otherwise
 * Fortface on the whole document image. The minimum match level comes from the subscription, with
 * the bio configuration as fallback. The session is created only after a transaction-limit check,
 * raw blobs are stored, and the chosen provider runs. Success or failure is then set against the
 * threshold and saved in one step. The base-class hooks for finishing sessions and building
 * reports are not used by this session type.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.Options;
using RT.Comb;
using BioIdentificationDocumentFaceMatchingSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioIdentificationDocumentFaceMatchingSessionModel;
#pragma warning disable 618

namespace Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;

public class BioIdentificationDocumentFaceMatchingService(
    IOptions<Configuration.BioConfig> bioConfig,
    IOptions<Configuration.FortFaceConfig> fortFaceConfig,
    ICombProvider combProvider,
    ITimeProvider timeProvider,
    RequestContext requestContext,
    BioSessionsRepository bioSessionsRepository,
    AppDbContext dbContext,
    FortFace.FortFaceService fortFaceService,
    Melsano.TelreTo.Site.Services.FaceTec.FaceTecService faceTecService,
    ScopedModelConverter scopedModelConverter,
    SubscriptionCache subscriptionCache,
    BioSessionTransactionService bioSessionTransactionService)
    : SpecializedBioSessionServiceBase<BioIdentificationDocumentFaceMatchingSession,
        BioIdentificationDocumentFaceMatchingSessionModel>
{
    private IOptions<Configuration.BioConfig> bioConfig = bioConfig;
    private IOptions<Configuration.FortFaceConfig> fortFaceConfig = fortFaceConfig;
    private ICombProvider combProvider = combProvider;
    private ITimeProvider timeProvider = timeProvider;
    private RequestContext requestContext = requestContext;
    private BioSessionsRepository bioSessionsRepository = bioSessionsRepository;
    private AppDbContext dbContext = dbContext;
    private FortFace.FortFaceService fortFaceService = fortFaceService;
    private Melsano.TelreTo.Site.Services.FaceTec.FaceTecService faceTecService = faceTecService;
    private ScopedModelConverter scopedModelConverter = scopedModelConverter;
    private SubscriptionCache subscriptionCache = subscriptionCache;
    private BioSessionTransactionService bioSessionTransactionService = bioSessionTransactionService;

    public async Task<IdentificationDocumentFaceMatchingResponse> ProcessDocumentFaceMatchAsync(
        LoadedFaceReference face, LoadedIdentificationDocumentReference document)
    {
        // The ! on RequestSubscription relies on EnsureNormalSubscriptionSpecified having thrown
        // if no normal subscription was given.
        this.requestContext.EnsureNormalSubscriptionSpecified();
        var subId = this.requestContext.RequestSubscription!.Value.NormalSubscriptionId;

        BioService.EnsureImageMimeTypeSupported(face.Image.ContentType.ToLower());

        IdentificationDocumentFaceMatchingProviders provider;
        BlobModel documentBlob;
        // A document face crop allows a FaceTec match, and the face map bytes decide 3D-2D over
        // 2D-2D.
        if (document.FaceCrop?.Blob != null)
        {
            provider = face.FaceTecFaceMapBytes != null
                ? IdentificationDocumentFaceMatchingProviders.FaceMatch3d2d
                : IdentificationDocumentFaceMatchingProviders.FaceMatch2d2d;
            documentBlob = document.FaceCrop.Blob;
        }
        else
        {
            provider = IdentificationDocumentFaceMatchingProviders.Fortface;
            // Fortface is the only option when the document has no face crop, so the request fails
            // with FortfaceNotEnabled rather than trying FaceTec.
            if (!this.fortFaceConfig.Value.IsEnabled())
            {
                throw new ApiException(ErrorCodesV2.FortfaceNotEnabled,
                    "Fortface provider is required for this operation but is not enabled");
            }
            // In this branch the face crop has no blob, so the front image is used, then the whole
            // file. If neither exists, the error is IdentificationDocumentInvalid.
            documentBlob = document.FaceCrop?.Blob ?? document.Front?.Blob ?? document.File?.Blob
                ?? throw new ApiException(ErrorCodesV2.IdentificationDocumentInvalid,
                    "Provided document does not contain a valid file");
        }

        // The list gives extra allowed types: PDF documents are accepted only for Fortface, and
        // FaceTec providers get none.
        BioService.EnsureDocumentMimeTypeSupported(documentBlob.ContentType.ToLower(),
            provider != IdentificationDocumentFaceMatchingProviders.Fortface
                ? new List<string>()
                : new List<string> { "application/pdf" });

        var subscription = await this.subscriptionCache.GetAsync(subId);

        int minMatchLevel;
        // Fortface and FaceTec 2D-2D share the 2D-2D threshold. Example: a subscription with no
        // 3D-2D override uses the configured DocumentFaceMatch3d2dMinMatchLevel.
        switch (getMatchType(provider))
        {
            case Melsano.TelreTo.Site.Classes.FaceMatchingTypes.Match2d2d:
                minMatchLevel = subscription.DocumentFaceMatch2d2dMinMatchLevel
                    ?? this.bioConfig.Value.DocumentFaceMatch2d2dMinMatchLevel;
                break;
            case Melsano.TelreTo.Site.Classes.FaceMatchingTypes.Match3d2d:
                minMatchLevel = subscription.DocumentFaceMatch3d2dMinMatchLevel
                    ?? this.bioConfig.Value.DocumentFaceMatch3d2dMinMatchLevel;
                break;
            default:
                throw new NotImplementedException();
        }

        // The session is created before any blob is stored or provider is called, so a rejected
        // limit check leaves no session data behind.
        var session = await createDocumentFaceMatchingSessionAsync(
            face, document, subId, provider, minMatchLevel);

        // Raw content is stored only when there is no existing stored entity; existing entities
        // are linked to the session through its properties at creation.
        if (document.IdentificationDocument == null)
        {
            await this.bioSessionsRepository.StoreDataBlobV1Async(session,
                BioSessionDataBlobTypes.IdentificationDocument, documentBlob.Content, documentBlob.ContentType);
        }
        if (face.SubjectFaceImage == null)
        {
            await this.bioSessionsRepository.StoreDataBlobV1Async(session,
                BioSessionDataBlobTypes.SubjectFaceImage, face.Image.Content, face.Image.ContentType);
        }

        // The check below reads session.Failure and session.ResultMatchLevel as they stand after
        // these calls. The 3D-2D path sends the face map bytes instead of the face image.
        switch (session.Provider)
        {
            case IdentificationDocumentFaceMatchingProviders.Fortface:
                await this.fortFaceService.ProcessDocumentFaceMatchAsync(session, face.Image, documentBlob);
                break;
            case IdentificationDocumentFaceMatchingProviders.FaceMatch2d2d:
                await this.faceTecService.ProcessDocumentFaceMatch2d2dAsync(session, face.Image, documentBlob);
                break;
            case IdentificationDocumentFaceMatchingProviders.FaceMatch3d2d:
#pragma warning disable CS8604 // Possible null reference argument.
                await this.faceTecService.ProcessDocumentFaceMatch3d2dAsync(
                    session, face.FaceTecFaceMapBytes, documentBlob);
#pragma warning restore CS8604 // Possible null reference argument.
                break;
            default:
                throw new NotImplementedException();
        }

        // A failure already set by the provider is kept. Otherwise, with minMatchLevel 5, a result
        // of 7 succeeds, 3 gives MatchLevelBelowMinimum and 0 gives NoMatch.
        session.DateEnded = this.timeProvider.Now;
        if (session.Failure == null)
        {
            if (session.ResultMatchLevel >= minMatchLevel)
            {
                session.Success = true;
            }
            else
            {
                session.Failure = session.ResultMatchLevel > 0
                    ? DocumentFaceMatchingFailures.MatchLevelBelowMinimum
                    : DocumentFaceMatchingFailures.NoMatch;
            }
        }

        // One save writes the session, its end date and its outcome; the response carries only the
        // id and the failure.
        await this.dbContext.SaveChangesAsync();

        return new IdentificationDocumentFaceMatchingResponse
        {
            SessionId = session.Id,
            Failure = session.Failure
        };
    }

    private async Task<BioIdentificationDocumentFaceMatchingSession>
        createDocumentFaceMatchingSessionAsync(
            LoadedFaceReference face,
            LoadedIdentificationDocumentReference document,
            Guid subId,
            IdentificationDocumentFaceMatchingProviders provider,
            int minMatchLevel)
    {
        // FaceMap is linked only for 3D-2D, the only provider that uses it. The agent comes from
        // the current request.
        var bioSession = new BioIdentificationDocumentFaceMatchingSession
        {
            Id = this.combProvider.Create(),
            InteractionMethod = BioSessionInteractionMethods.ApiPublicMethod,
            PlatformPreference = BioSessionPlatformPreferences.Native,
            DateCreated = this.timeProvider.Now,
            DateStarted = this.timeProvider.Now,

            MatchFaceToDocument = true,
            SubscriptionId = subId,
            Provider = provider,
            IdentificationDocument = document.IdentificationDocument,
            FaceMap = provider == IdentificationDocumentFaceMatchingProviders.FaceMatch3d2d ?
                face.FaceMap : null,
            SubjectFaceImage = face.SubjectFaceImage,
            MinMatchLevel = minMatchLevel,
            AgentId = this.requestContext.Agent.Id
        };

        // The limit check runs before AddSessionAsync so an over-limit request throws before the
        // session is added.
        await this.bioSessionTransactionService.EnsureSessionTransactionLimitsNotReachedAsync(bioSession);

        await this.bioSessionsRepository.AddSessionAsync(bioSession);
        return bioSession;
    }

    /// <summary>
    /// Maps a provider to the threshold family used for minMatchLevel.
    /// </summary>
    private static Melsano.TelreTo.Site.Classes.FaceMatchingTypes getMatchType(
        IdentificationDocumentFaceMatchingProviders provider)
    {
        switch (provider)
        {
            case IdentificationDocumentFaceMatchingProviders.Fortface:
                return Melsano.TelreTo.Site.Classes.FaceMatchingTypes.Match2d2d;

            case IdentificationDocumentFaceMatchingProviders.FaceMatch2d2d:
                return Melsano.TelreTo.Site.Classes.FaceMatchingTypes.Match2d2d;

            case IdentificationDocumentFaceMatchingProviders.FaceMatch3d2d:
                return Melsano.TelreTo.Site.Classes.FaceMatchingTypes.Match3d2d;

            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// These sessions are completed inside ProcessDocumentFaceMatchAsync, which sets the end date
    /// and outcome itself, so the generic finishing hook is refused.
    /// </summary>
    protected override Task FinishSessionAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentFaceMatchingSession session,
        bool saveChanges = true)
    {
        throw new NotSupportedException();
    }

    protected override async Task<BioIdentificationDocumentFaceMatchingSessionModel> ToModelAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentFaceMatchingSession session)
    {
        // Adds the matching-specific ids, levels and failure on top of the common session fields.
        var model = await this.scopedModelConverter.ToModelAsync<BioIdentificationDocumentFaceMatchingSessionModel>(session, (model =>
        {
            model.Provider = session.Provider;
            model.SubjectFaceImageId = session.SubjectFaceImageId;
            model.FaceMapId = session.FaceMapId;
            model.IdentificationDocumentId = session.IdentificationDocumentId;
            model.MinMatchLevel = session.MinMatchLevel;
            model.ResultMatchLevel = session.ResultMatchLevel;
            model.Failure = session.Failure;
        }));
        return model;
    }

    protected override Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentFaceMatchingSession session)
    {
        // This session type reports no document or image URLs, so the summary is empty.
        return Task.FromResult(new BioSessionSensitiveDataModel());
    }

    protected override Task GenerateResultReportAsync(
        Melsano.TelreTo.Site.Entities.BioIdentificationDocumentFaceMatchingSession session, Stream outStream,
        bool forceRegeneration)
    {
        throw new NotImplementedException();
    }
}
