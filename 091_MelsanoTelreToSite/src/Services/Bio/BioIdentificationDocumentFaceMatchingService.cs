/*
 * Runs a one-shot match between a face and an identity document for the caller's subscription. It
 * checks the inputs, picks a matching provider from what the face and document carry, and records
 * a session. It then stores any raw images not already tied to saved entities and hands scoring to
 * the FortFace or FaceTec service. Finally it turns the returned match level into success or a
 * failure reason and saves everything in one step. The session starts and ends inside that single
 * call, so the base class's capture and finish hooks throw NotSupportedException here.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.ClientAppApi.Bio;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Melsano.Spa.Engine;
using Melsano.Abstractions;
using Microsoft.Extensions.Options;
using RT.Comb;

namespace Melsano.TelreTo.Site.Services.Bio
{
    public class BioIdentificationDocumentFaceMatchingService : SpecializedBioSessionServiceBase<BioIdentificationDocumentFaceMatchingSession, BioIdentificationDocumentFaceMatchingSessionModel>
    {
        private readonly IOptions<BioConfig> bioConfig;
        private readonly IOptions<FortFaceConfig> fortFaceConfig;
        private readonly ICombProvider combProvider;
        private readonly ITimeProvider timeProvider;
        private readonly RequestContext requestContext;
        private readonly BioSessionsRepository bioSessionsRepository;
        private readonly AppDbContext dbContext;
        private readonly FortFaceService fortFaceService;
        private readonly FaceTecService faceTecService;
        private readonly ScopedModelConverter scopedModelConverter;
        private readonly SubscriptionCache subscriptionCache;

        public BioIdentificationDocumentFaceMatchingService(IOptions<BioConfig> bioConfig, IOptions<FortFaceConfig> fortFaceConfig,
            ICombProvider combProvider, ITimeProvider timeProvider,  RequestContext requestContext, 
            BioSessionsRepository bioSessionsRepository, AppDbContext dbContext, FortFaceService fortFaceService, 
            FaceTecService faceTecService, ScopedModelConverter scopedModelConverter, SubscriptionCache subscriptionCache)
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
            this.scopedModelConverter = scopedModelConverter;
            this.subscriptionCache = subscriptionCache;
        }

        /// <summary>
        /// Order matters: input checks and provider choice happen before a session exists, so a
        /// rejected request leaves no session behind. Once the session is created, every later path
        /// ends in the single SaveChangesAsync, unless a call throws.
        /// </summary>
        public async Task<IdentificationDocumentFaceMatchingResponse> ProcessDocumentFaceMatchAsync(LoadedFaceReference face, LoadedIdentificationDocumentReference document)
        {
            // Checking the subscription first is what makes the null-forgiving access on the next
            // line hold.
            requestContext.EnsureNormalSubscriptionSpecified();
            var subId = requestContext.RequestSubscription!.Value.NormalSubscriptionId;

            BioService.EnsureImageMimeTypeSupported(face.Image.ContentType.ToLower());

            IdentificationDocumentFaceMatchingProviders provider;

            // A document with a face crop blob is matched by FaceTec. It uses 3D-to-2D when the
            // face carries FaceTec face map bytes, and 2D-to-2D otherwise.
            var documentBlob = document.FaceCrop?.Blob;
            if (documentBlob != null)
            {
                provider = face.FaceTecFaceMapBytes != null
                    ? IdentificationDocumentFaceMatchingProviders.FaceTecMatch3d2d
                    : IdentificationDocumentFaceMatchingProviders.FaceTecMatch2d2d;
            }
            else
            {
                // Without a face crop, only the FortFace backoffice route can handle the document,
                // so that provider must be enabled.
                provider = IdentificationDocumentFaceMatchingProviders.FortFaceBackofficeDocument;

                if (!fortFaceConfig.Value.IsEnabled())
                {
                    throw new ApiException(ErrorCodesV2.FortFaceProviderNotEnabled, "Fortface provider is required for this operation but is not enabled");
                }

                // In this branch the face crop has no blob, so the front image is used if present,
                // then the whole file. With neither, the request fails with
                // DocumentUnsupportedFile.
                documentBlob = document.FaceCrop?.Blob
                               ?? document.Front?.Blob
                               ?? document.File?.Blob
                               ?? throw new ApiException(ErrorCodesV2.DocumentUnsupportedFile, "Provided document does not contain a valid file");
            }

            var documentContentType = documentBlob.ContentType.ToLower();
            // Only the FortFace route passes application/pdf as an extra allowed type. The FaceTec
            // routes pass an empty list.
            var mimeTypeWhitelist = provider == IdentificationDocumentFaceMatchingProviders.FortFaceBackofficeDocument
                ? new List<string>( ["application/pdf"] )
                : new List<string>();
            BioService.EnsureDocumentMimeTypeSupported(documentContentType,  mimeTypeWhitelist);

            var subscription = await subscriptionCache.GetAsync(subId);
            var matchType = getMatchType(provider);
            // The subscription's own threshold wins, and the configured default applies when it is
            // null. For example, with a null 2D-2D level on the subscription and a config value of
            // 70, minMatchLevel is 70. FortFace and FaceTec 2D-2D share the 2D-2D threshold.
            var minMatchLevel = matchType switch
            {
                FaceMatchingTypes.Match2d2d => subscription.DocumentFaceMatch2d2dMinMatchLevel ?? bioConfig.Value.DocumentFaceMatch2d2dMinMatchLevel,
                FaceMatchingTypes.Match3d2d => subscription.DocumentFaceMatch3d2dMinMatchLevel ?? bioConfig.Value.DocumentFaceMatch3d2dMinMatchLevel,
                _ => throw new NotImplementedException(),
            };

            // The session is created before blobs are stored and before the provider runs, because
            // both take the session as their target.
            var session = await createDocumentFaceMatchingSessionAsync(face, document, subId, provider, minMatchLevel);

            // Raw document bytes are stored only when the document is not already a saved
            // identification document entity. Otherwise the session just references that entity.
            if (document.IdentificationDocument == null)
            {
                await bioSessionsRepository.StoreDataBlobV1Async(session, BioSessionDataBlobTypes.IdentificationDocumentImage,
                    documentBlob.Content, documentBlob.ContentType);
            }

            // The same rule applies to the face: raw bytes are stored only when no saved subject
            // face image is linked.
            if (face.SubjectFaceImage == null)
            {
                await bioSessionsRepository.StoreDataBlobV1Async(session, BioSessionDataBlobTypes.FaceImage,
                    face.Image.Content, face.Image.ContentType);
            };

            // The 3D-2D route sends the face map bytes instead of the face image. The code below
            // reads Failure and ResultMatchLevel from the session after this call returns.
            await (session.Provider switch
            {
                IdentificationDocumentFaceMatchingProviders.FortFaceBackofficeDocument => fortFaceService.ProcessDocumentFaceMatchAsync(session, face.Image, documentBlob),
                IdentificationDocumentFaceMatchingProviders.FaceTecMatch2d2d => faceTecService.ProcessDocumentFaceMatch2d2dAsync(session, face.Image, documentBlob),
                IdentificationDocumentFaceMatchingProviders.FaceTecMatch3d2d => faceTecService.ProcessDocumentFaceMatch3d2dAsync(session, face.FaceTecFaceMapBytes, documentBlob),
                _ => throw new NotImplementedException()
            });

            // The end date is set whatever the outcome, including a failure reported by the
            // provider.
            session.DateEnded = timeProvider.Now;

            // A failure already set by the provider is kept as is, and only a clean run is scored
            // here.
            if (session.Failure == null)
            {
                if (session.ResultMatchLevel >= minMatchLevel)
                {
                    session.Success = true;
                }
                else
                {
                    // With minMatchLevel 70, a result of 75 sets Success, and a result of 40 gives
                    // MinMatchLevelNotAchieved. A result of 0 or below is treated as
                    // CancelledOrTimeout.
                    session.Failure = session.ResultMatchLevel > 0
                        ? DocumentFaceMatchingFailures.MinMatchLevelNotAchieved
                        : DocumentFaceMatchingFailures.CancelledOrTimeout;
                }
            }

            // One save commits the session's final state together with anything stored or added
            // earlier in this call.
            await dbContext.SaveChangesAsync();

            // After the scoring block, a null Failure means Success was set, so callers can read
            // success from Failure alone.
            return new IdentificationDocumentFaceMatchingResponse
            {
                SessionId = session.Id,
                Failure = session.Failure,
            };
        }

        /// <summary>
        /// Builds and registers the session entity. Interaction method and platform are
        /// NotApplicable because no client-side capture takes place. The Id comes from the COMB
        /// provider. DateCreated and DateStarted each read the clock separately.
        /// </summary>
        private async Task<BioIdentificationDocumentFaceMatchingSession> createDocumentFaceMatchingSessionAsync(LoadedFaceReference face,  LoadedIdentificationDocumentReference document, Guid subId, IdentificationDocumentFaceMatchingProviders provider, int minMatchLevel)
        {
            var bioSession = new BioIdentificationDocumentFaceMatchingSession
            {
                Id = combProvider.Create(),
                InteractionMethod = BioSessionInteractionMethods.NotApplicable,
                PlatformPreference = BioSessionPlatformPreferences.NotApplicable,
                DateCreated = timeProvider.Now,
                DateStarted = timeProvider.Now,
                MatchFaceToDocument = true,
                SubscriptionId = subId,

                Provider = provider,
                IdentificationDocument = document.IdentificationDocument,
                FaceMap = provider == IdentificationDocumentFaceMatchingProviders.FaceTecMatch3d2d ? face.FaceMap : null,
                SubjectFaceImage = face.SubjectFaceImage,
                MinMatchLevel = minMatchLevel,
            };

            await bioSessionsRepository.AddSessionAsync(bioSession);
            return bioSession;
        }

        /// <summary>
        /// Maps a provider to the match type that selects the threshold. Both 2D providers share
        /// Match2d2d, and an unknown provider throws.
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

        /// <summary>
        /// Finishing is done inline by ProcessDocumentFaceMatchAsync, so the base class's finish
        /// hook is not used for this session type.
        /// </summary>
        protected override Task FinishSessionAsync(BioIdentificationDocumentFaceMatchingSession session, bool saveChanges = true)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This session type has no interactive capture or ID scan step, so these base class hooks
        /// throw NotSupportedException.
        /// </summary>
        protected override Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioIdentificationDocumentFaceMatchingSession session, FortFaceSdkLivenessRequest request)
        {
            throw new NotSupportedException();
        }
        protected override Task<FaceTecLiveness3dResponse> ProcessFaceTecCaptureAsync(BioIdentificationDocumentFaceMatchingSession session, FaceTecLiveness3dRequest request)
        {
            throw new NotSupportedException();
        }

        protected override Task<FaceTecIdScanClientResponse> ProcessFaceTecIdScanAsync(BioIdentificationDocumentFaceMatchingSession session, FaceTecIdScanOnlyRequest request)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The callback copies the fields specific to this session type: provider, linked entity
        /// ids, threshold, result level and failure.
        /// </summary>
        protected override async Task<BioIdentificationDocumentFaceMatchingSessionModel> ToModelAsync(BioIdentificationDocumentFaceMatchingSession session)
        {
            var m = await scopedModelConverter.ToModelAsync<BioIdentificationDocumentFaceMatchingSessionModel>(session, model =>
            {
                model.Provider = session.Provider;
                model.SubjectFaceImageId = session.SubjectFaceImageId;
                model.FaceMapId = session.FaceMapId;
                model.IdentificationDocumentId = session.IdentificationDocumentId;
                model.MinMatchLevel = session.MinMatchLevel;
                model.ResultMatchLevel = session.ResultMatchLevel;
                model.Failure = session.Failure;
            });

            return m;
        }

        /// <summary>
        /// This session type reports an empty sensitive data summary.
        /// </summary>
        protected override Task<BioSessionSensitiveDataSummaryModel> GetSessionSensitiveDataSummaryAsync(BioIdentificationDocumentFaceMatchingSession session)
        {
            return Task.FromResult(new BioSessionSensitiveDataSummaryModel
            {
            });
        }
    }
}
