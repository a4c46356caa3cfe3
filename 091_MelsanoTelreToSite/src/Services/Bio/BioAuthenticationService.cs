/*
 * Runs face authentication sessions that check a new face capture against a subject already on
 * record. PrepareSessionAsync picks the matching method from two facts: whether the session uses
 * FaceTec liveness, and whether the subject has a FaceTec record. The three capture paths are a
 * native image upload, a FortFace SDK capture and a FaceTec 3d scan. Each one sends the face
 * either to Process2dAuthenticationAsync or to HandleFaceTecLivenessWithMatchAttemptAsync. Those
 * methods mark the session succeeded or failed through the sessions repository. All changes build
 * up on entities tracked by the scoped AppDbContext and are written only by explicit
 * SaveChangesAsync calls, some of them inside FinishSessionAsync.
 */
using Melsano.Abstractions;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Authentications;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FaceTec.Processors;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioAuthenticationService : SpecializedBioSessionServiceBase<BioAuthenticationSession, BioAuthenticationSessionModel>
{
    /// <summary>
    /// Dependencies are injected through the constructor and kept for the lifetime of this service
    /// instance.
    /// </summary>
    IOptions<BioConfig> bioConfig;
    ICombProvider combProvider;
    ITimeProvider timeProvider;
    AppDbContext dbContext;
    BioSessionsRepository bioSessionsRepository;
    FaceTecRepository faceTecRepository;
    FaceTecService faceTecService;
    SubscriptionCache subscriptionCache;
    FortFaceService fortFaceService;
    BioSubjectsRepository bioSubjectsRepository;
    /// <summary>
    /// The two FaceTec match processors are wrapped in Lazy, so each is built only on the first
    /// access to its Value in ProcessFaceTecCaptureAsync.
    /// </summary>
    Lazy<FaceTecMatch3d3dProcessor> match3d3dProcessor;
    Lazy<FaceTecMatch3d2dProcessor> match3d2dProcessor;
    RequestContext requestContext;
    ScopedModelConverter scopedModelConverter;
    BioLivenessService bioLivenessService;
    BioSensitiveDataService bioSensitiveDataService;
    BioSubjectsService bioSubjectsService;

    public BioAuthenticationService(
        IOptions<BioConfig> bioConfig,
        ICombProvider combProvider,
        ITimeProvider timeProvider,
        AppDbContext dbContext,
        BioSessionsRepository bioSessionsRepository,
        FaceTecRepository faceTecRepository,
        FaceTecService faceTecService,
        SubscriptionCache subscriptionCache,
        FortFaceService fortFaceService,
        BioSubjectsRepository bioSubjectsRepository,
        Lazy<FaceTecMatch3d3dProcessor> match3d3dProcessor,
        Lazy<FaceTecMatch3d2dProcessor> match3d2dProcessor,
        RequestContext requestContext,
        ScopedModelConverter scopedModelConverter,
            BioLivenessService bioLivenessService,
            BioSensitiveDataService bioSensitiveDataService,
            BioSubjectsService bioSubjectsService
    )
    {
        this.bioConfig = bioConfig;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.dbContext = dbContext;
        this.bioSessionsRepository = bioSessionsRepository;
        this.faceTecRepository = faceTecRepository;
        this.faceTecService = faceTecService;
        this.subscriptionCache = subscriptionCache;
        this.fortFaceService = fortFaceService;
        this.bioSubjectsRepository = bioSubjectsRepository;
        this.match3d3dProcessor = match3d3dProcessor;
        this.match3d2dProcessor = match3d2dProcessor;
        this.requestContext = requestContext;
        this.scopedModelConverter = scopedModelConverter;
        this.bioLivenessService = bioLivenessService;
        this.bioSensitiveDataService = bioSensitiveDataService;
        this.bioSubjectsService = bioSubjectsService;
    }

    /// <summary>
    /// Must run before anything reads FaceAuthenticationProvider. An explicitly passed subject
    /// wins; the reference is resolved only when subject is null. FaceLivenessProvider must already
    /// be set on the session, because it feeds the provider choice below.
    /// </summary>
    public async Task PrepareSessionAsync(BioAuthenticationSession session, BioSubjectReference subjectReference = null, BioSubject subject = null)
    {
        subject??= await this.bioSubjectsService.GetRequiredBioSubjectAsync(subjectReference);
        // Loads the subject's FaceTec record, so the null check on FaceTecSubject below reflects
        // stored data rather than an unloaded navigation.
        await this.faceTecRepository.LoadFaceTecSubjectAsync(subject);
        session.SubjectIdentifier = subject.Identifier;
        session.Subject = subject;
        // Counts two conditions: the session uses FaceTec liveness, and the subject has a FaceTec
        // record. Both true gives 2 and a 3d-to-3d FaceTec match. Either one alone gives 1 and
        // FaceTec2d. Neither gives 0 and the Amplia2dSdk image-to-image match. For example, a
        // native session with Amplia liveness for a subject enrolled in FaceTec scores 1, so its
        // photo is matched against the stored FaceTec face map.
        int providerConfigured =
            (session.FaceLivenessProvider == FaceLivenessProviders.FaceTec ? 1 : 0) +
            (subject.FaceTecSubject != null ? 1 : 0);
        session.FaceAuthenticationProvider = providerConfigured switch
        {
            1 => FaceAuthenticationProviders.FaceTec2d,
            2 => FaceAuthenticationProviders.FaceTec,
            _ => FaceAuthenticationProviders.Amplia2dSdk
        };
    }

    /// <summary>
    /// Closes a session. A failed session must have an authentication provider, otherwise
    /// NotImplementedException is thrown. A failure reason set earlier is kept, and Unknown fills
    /// in only when none was set. DateEnded is also kept if it was already set. With saveChanges
    /// false the caller takes on persisting the changes.
    /// </summary>
    protected override async Task FinishSessionAsync(BioAuthenticationSession authentication, bool saveChanges = true)
    {
        if (!authentication.Success)
        {
            if (authentication.FaceAuthenticationProvider != null)
                authentication.Failure ??= BioAuthenticationFailures.Unknown;
            else
                throw new NotImplementedException();
        }

        authentication.DateEnded ??= timeProvider.Now;
        if (saveChanges)
            await dbContext.SaveChangesAsync(default);
    }

    /// <summary>
    /// Synchronous authentication from a single uploaded face image. Liveness is checked with
    /// Amplia only when the request asks for it. Because FaceLivenessProvider is never FaceTec
    /// here, the provider ends up FaceTec2d for subjects with a FaceTec record and Amplia2dSdk for
    /// all others.
    /// </summary>
    public async Task<BioAuthenticationResponse> AuthenticateSubject2dAsync(BioSubject subject, BioAuthenticationRequest request)
    {
        Guid subscriptionId = subject.SubscriptionId;
        var authentication = new BioAuthenticationSession
        {
            Id = combProvider.Create(),
            InteractionMethod = BioSessionInteractionMethods.Native,
            PlatformPreference = BioSessionPlatformPreferences.Android,
            DateCreated = timeProvider.Now,
            DateStarted = timeProvider.Now,
            FaceLivenessProvider = request.CheckLiveness2d ? FaceLivenessProviders.Amplia : null,
            IdentificationDocumentProvider = null,
            MatchFaceToDocument = null,
            SubscriptionId = subscriptionId,
        };
        // The subject is passed directly, so PrepareSessionAsync skips resolving the subject and
        // only loads its FaceTec data and picks the provider.
        await PrepareSessionAsync(authentication, null, subject);

        // The session is given to the repository with its subject and provider already filled in
        // by the preparation step.
        await this.bioSessionsRepository.AddSessionAsync(authentication);

        // The face image is stored as a version-1 blob before matching.
        // GetSessionSensitiveDataSummaryAsync later looks up exactly this type and version for
        // native sessions. Storing it first also keeps the image even if processing throws.
        await this.bioSessionsRepository.StoreDataBlobV1Async(authentication, BioSessionDataBlobTypes.FaceImage, request.FaceImage.Content, request.FaceImage.ContentType);

        try
        {
            await Process2dAuthenticationAsync(authentication, new LoadedFaceReference
            {
                Image = request.FaceImage,
            });
        }
        catch (Exception ex)
        {
            // The error is recorded against the session and then rethrown, so FinishSessionAsync
            // is not reached on this path.
            await this.bioSessionsRepository.TryPersistServerErrorAsync(authentication, ex);
            throw;
        }

        // Fills in the end date and any default failure reason, then saves everything queued by
        // the repository calls above.
        await FinishSessionAsync(authentication);

        return new BioAuthenticationResponse()
        {
            Failure = authentication.Failure,
            SessionId = authentication.Id,
        };
    }

    /// <summary>
    /// FortFace SDK capture. FortFaceService handles liveness and returns a response for the
    /// client. Only when it also yields a captured face does the 2d authentication run on that
    /// face.
    /// </summary>
    protected override async Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioAuthenticationSession authentication, FortFaceSdkLivenessRequest request)
    {
        var result = await this.fortFaceService.ProcessSdkLivenessAsync(authentication, request);
        var response = result.Response;
        if (result.CapturedFace != null)
        {
            await Process2dAuthenticationAsync(authentication, result.CapturedFace);
            // A failed match overrides the liveness result the client would otherwise see, and
            // flags that the whole bio session has failed.
            if (authentication.Failed)
            {
                response.Success = false;
                response.BioSessionFailed = true;
            }
        }
        // Saves whether or not a face was captured, so state changed by the FortFace call is
        // persisted too.
        await this.dbContext.SaveChangesAsync();
        return response;
    }

    /// <summary>
    /// FaceTec 3d scan capture. The provider chosen in PrepareSessionAsync decides which processor
    /// runs: a 3d-to-3d match for FaceTec, or a 3d-to-2d match for FaceTec2d. Both branches build
    /// the same callback around different request types. Any other provider throws
    /// NotImplementedException.
    /// </summary>
    protected override async Task<FaceTecLiveness3dResponse> ProcessFaceTecCaptureAsync(BioAuthenticationSession authentication, FaceTecLiveness3dRequest request)
    {
        var subscription = await this.subscriptionCache.GetAsync(authentication.SubscriptionId);
        if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.FaceTec)
        {
            return await this.match3d3dProcessor.Value.ProcessRequestAsync(
                new FaceTecRequestContext<FaceTecServerLiveness3dResponse, Melsano.TelreTo.Site.Classes.FaceTec.Api.Match.FaceTecMatch3d3dRequest, Melsano.TelreTo.Site.Classes.FaceTec.Api.Match.FaceTecMatch3d3dResponse>(
                    subscription,
                    new Melsano.TelreTo.Site.Classes.FaceTec.Api.Match.FaceTecMatch3d3dRequest
                    {
                        AuditTrailImage = request.AuditTrailImage,
                        FaceScan = request.FaceScan,
                        LowQualityAuditTrailImage = request.LowQualityAuditTrailImage,
                    },
                    this.requestContext.GetFaceTecApiHeaders(),
                    authentication,
                    async context =>
                    {
                        // The callback receives the FaceTec server response. It hands the returned
                        // face map and audit trail image, tied to the current FaceTec session, to
                        // the shared match handler.
                        var serverResponse = context.ServerResponse;
                        await HandleFaceTecLivenessWithMatchAttemptAsync(context.GetRequiredBioSession(), context.FaceTecSession, context.FaceTecSubject, new LoadedFaceReference
                        {
                            FaceTecFaceMapBytes = serverResponse.FaceMap,
                            Image = new BlobModel()
                            {
                                Content = context.Request.AuditTrailImage,
                                ContentType = FaceTecContentTypes.FaceTecLivenessAuditTrailImageContentType,
                            },
                            OriginFaceTecSession = context.FaceTecSession,
                        }, serverResponse);

                        // Marks the processor context as failed so the processor can report the
                        // failed session to the client.
                        if (context.BioSession.Failed)
                            context.SessionFailed = true;

                        // Sessions created implicitly from a FaceTec session are closed here.
                        // Passing false means this call does not save on its own.
                        if (context.BioSession.ImplicitFromFaceTecSession)
                            await FinishSessionAsync(context.GetRequiredBioSession(), false);
                    }
                )
            );
        }
        else if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.FaceTec2d)
        {
            return await this.match3d2dProcessor.Value.ProcessRequestAsync(
                new FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecLiveness3dRequest, FaceTecLiveness3dResponse>(
                    subscription,
                    new FaceTecLiveness3dRequest
                    {
                        AuditTrailImage = request.AuditTrailImage,
                        FaceScan = request.FaceScan,
                        LowQualityAuditTrailImage = request.LowQualityAuditTrailImage,
                    },
                    this.requestContext.GetFaceTecApiHeaders(),
                    authentication,
                    async context =>
                    {
                        // Same handling as the 3d-to-3d branch, applied to the 3d-to-2d
                        // processor's context.
                        var serverResponse = context.ServerResponse;
                        await HandleFaceTecLivenessWithMatchAttemptAsync(context.GetRequiredBioSession(), context.FaceTecSession, context.FaceTecSubject, new LoadedFaceReference
                        {
                            FaceTecFaceMapBytes = serverResponse.FaceMap,
                            Image = new BlobModel()
                            {
                                Content = context.Request.AuditTrailImage,
                                ContentType = FaceTecContentTypes.FaceTecLivenessAuditTrailImageContentType,
                            },
                            OriginFaceTecSession = context.FaceTecSession,
                        }, serverResponse);

                        if (context.BioSession.Failed)
                            context.SessionFailed = true;

                        if (context.BioSession.ImplicitFromFaceTecSession)
                            await FinishSessionAsync(context.GetRequiredBioSession(), false);
                    }
                )
            );
        }
        else
            throw new NotImplementedException();
    }

    public async Task HandleFaceTecLivenessWithMatchAttemptAsync(
        BioAuthenticationSession authentication,
        FaceTecSession faceTecSession,
        FaceTecSubject faceTecAuthenticationSubject,
        LoadedFaceReference face,
        FaceTecServerLiveness3dResponse serverResponse
        )
    {
        // Guards the preconditions. The session must use FaceTec liveness with a FaceTec-based
        // provider. The FaceTec session must be a Liveness3dMatch3d or Liveness3dMatch2d session,
        // and it must be the one the face came from. Breaking any of these throws
        // InvalidOperationException.
        if (authentication.FaceLivenessProvider != FaceLivenessProviders.FaceTec)
            throw new InvalidOperationException();
        if (authentication.FaceAuthenticationProvider != FaceAuthenticationProviders.FaceTec && authentication.FaceAuthenticationProvider != FaceAuthenticationProviders.FaceTec2d)
            throw new InvalidOperationException();

        if (faceTecSession == null || ((faceTecSession.Type != FaceTecSessionTypes.Liveness3dMatch3d && faceTecSession.Type != FaceTecSessionTypes.Liveness3dMatch2d) || face.OriginFaceTecSession != faceTecSession))
            throw new InvalidOperationException();

        // Loads the subject so its FaceTec record can be compared with the one the processor
        // matched against. A mismatch throws.
        await this.bioSessionsRepository.LoadAuthenticationSubjectAsync(authentication);
        var subject = authentication.Subject;

        if (subject.FaceTecSubject != faceTecAuthenticationSubject)
            throw new InvalidOperationException();

        // On success a face map is required. The FaceTec session is then bound to the subject and
        // stamped with DateSucceeded. If liveness passed but the response is not a success, the
        // face was live but did not match, so the failure is FaceDoesntMatch. If liveness itself
        // did not pass, neither branch runs and the session is left unchanged.
        if (serverResponse.Success)
        {
            if (serverResponse?.FaceMap == null)
                throw new ApiException(ErrorCodesV2.FaceTecResponseDoesNotContainFaceMap, "Match3d3d response does not contain FaceMap");
            faceTecSession.AuthenticationSubject = faceTecAuthenticationSubject;
            faceTecSession.DateSucceeded = this.timeProvider.Now;
        }
        else if (serverResponse.FaceScanSecurityChecks?.FaceScanLivenessCheckSucceeded == true && !serverResponse.Success)
            this.bioSessionsRepository.SetSessionFailed(authentication, failure: BioAuthenticationFailures.FaceDoesntMatch);

        // Tests DateSucceeded rather than the server response, so a FaceTec session stamped as
        // succeeded before this call also marks the authentication as succeeded.
        if (faceTecSession.DateSucceeded != null)
        {
            this.bioSessionsRepository.SetSessionSucceeded(authentication);

            // After success, a subject without a FaceTec record gets one created from this face
            // map. This happens in the FaceTec2d case. Otherwise the new face map is registered as
            // the subject's primary one, so later matches use the latest capture.
            if (subject.FaceTecSubject == null)
                await this.faceTecService.CreateFaceTecSubjectAsync(subject, faceTecSession, face.FaceTecFaceMapBytes, face.Image.Content);
            else
                await this.faceTecService.RegisterFaceMapAsync(face.FaceTecFaceMapBytes, face.Image.Content, subject.FaceTecSubject, makePrimary: true, faceTecSession.EncryptionKeyId);
        }
    }

    /// <summary>
    /// Matches a single face image against the subject's stored reference. Amplia liveness runs
    /// first when configured, and a non-live result ends with NonLive before any match. The
    /// low-quality flag comes from the subscription when set, or else from the global BioConfig.
    /// </summary>
    public async Task Process2dAuthenticationAsync(BioAuthenticationSession authentication, LoadedFaceReference face)
    {
        await this.bioSessionsRepository.LoadAuthenticationSubjectAsync(authentication);
        var subject = authentication.Subject;

        if (authentication.FaceLivenessProvider == FaceLivenessProviders.Amplia)
        {
            var livenessSuccess = await this.faceTecService.CheckLiveness2dAsync(authentication, face.Image);
            if (!livenessSuccess)
            {
                setSessionFailed(authentication, BioAuthenticationFailures.NonLive);
                return;
            }
        }

        var sub = await this.subscriptionCache.GetAsync(authentication.SubscriptionId);
        var lowQuality = sub.UseLowQualityFaceAuthentication ?? this.bioConfig.Value.UseLowQualityFaceAuthentication;

        // FaceTec2d compares the image with the subject's current FaceTec face map.
        // CurrentFaceMapId must have a value, or .Value throws.
        if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.FaceTec2d)
        {
            var subjectFaceMap = await this.faceTecRepository.GetRequiredFaceMapAsync(subject.FaceTecSubject.CurrentFaceMapId.Value);
            var referenceFaceMap = await this.faceTecRepository.GetFaceMapBlobAsync(subjectFaceMap);

            var match3d2dMinLevel = sub.AuthenticationFaceTecMatch3d2dMinMatchLevel ?? bioConfig.Value.AuthenticationFaceTecMatch3d2dMinMatchLevel;
            // In low-quality mode the required match level is capped at 5. A configured 8 becomes
            // 5, while a configured 3 stays 3.
            if (lowQuality && match3d2dMinLevel > 5)
                match3d2dMinLevel = 5;
            var response = await this.faceTecService.ProcessMatch3d2dAsync(new Melsano.TelreTo.Site.Classes.FaceTec.Server.FaceTecServerMatch3d2dFacePortraitRequest
            {
                Image = face.Image.Content,
                MinMatchLevel = match3d2dMinLevel,
                FaceMap = referenceFaceMap.FaceMap,
            }, false, lowQuality: lowQuality);
            handleFaceTecMatchResponse(response, authentication, match3d2dMinLevel, matchedLevel: response.MatchLevel, response.ImageProcessingStatusEnumInt);
        }
        else if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.Amplia2dSdk)
        {
            // Amplia2dSdk compares the subject's stored face image with the new image, using the
            // 2d-to-2d threshold that has the same subscription-then-config fallback and the same
            // low-quality cap.
            var originalSubjectFace = await this.bioSubjectsRepository.GetBioSubjectFaceAndBlobAsync(subject);

            var match2d2dMinLevel = sub.AuthenticationFaceTecMatch2d2dMinMatchLevel ?? bioConfig.Value.AuthenticationFaceTecMatch2d2dMinMatchLevel;
            if (lowQuality && match2d2dMinLevel > 5)
                match2d2dMinLevel = 5;
            var response = await this.faceTecService.ProcessMatch2d2dAsync(new Melsano.TelreTo.Site.Classes.FaceTec.Api.Match.FaceTecMatch2d2dRequest
            {
                Image0 = originalSubjectFace.Blob.Content,
                Image1 = face.Image.Content,
                MinMatchLevel = match2d2dMinLevel,
            }, false, lowQuality: lowQuality);
            handleFaceTecMatchResponse(response, authentication, match2d2dMinLevel, matchedLevel: response.MatchLevel, response.Image1ProcessingStatusEnumInt);
        }
        else
            throw new InvalidOperationException();
    }

    /// <summary>
    /// Turns a match response into a session outcome. A null or unprocessed response fails the
    /// session with Unknown. Success needs both response.Success and a matched level at or above
    /// the minimum. A null matched level makes the lifted comparison false, so it goes to the
    /// failure branches.
    /// </summary>
    private void handleFaceTecMatchResponse(Melsano.FaceTec.Api.FaceTecBaseResponse response, BioAuthenticationSession authentication, int minMatchLevel, int? matchedLevel, Site.Classes.FaceTec.Api.Match.ImageProcessingStatusEnumInt? imageStatus)
    {
        if (response == null || !response.WasProcessed)
        {
            setSessionFailed(authentication, BioAuthenticationFailures.Unknown);
            return;
        }
        if (response.Success && matchedLevel >= minMatchLevel)
        {
            this.bioSessionsRepository.SetSessionSucceeded(authentication);
        }
        else if (imageStatus != Site.Classes.FaceTec.Api.Match.ImageProcessingStatusEnumInt.FACE_FOUND_WITH_SUFFICIENT_QUALITY)
            setSessionFailed(authentication, BioAuthenticationFailures.BadQualityImage);
        else
            setSessionFailed(authentication, BioAuthenticationFailures.FaceDoesntMatch);
    }

    /// <summary>
    /// Every failure in this class's 2d path goes through the repository so the session is marked
    /// in one consistent way.
    /// </summary>
    private void setSessionFailed(BioAuthenticationSession session, BioAuthenticationFailures failure)
    {
        this.bioSessionsRepository.SetSessionFailed(session, failure: failure);
    }

    /// <summary>
    /// ID document scans are not part of authentication, so this override always throws
    /// NotSupportedException.
    /// </summary>
    protected override Task<FaceTecIdScanClientResponse> ProcessFaceTecIdScanAsync(BioAuthenticationSession session, FaceTecIdScanOnlyRequest request)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// The liveness service fills the shared liveness fields first. The authentication-specific
    /// fields are then copied onto the model inside the converter's callback.
    /// </summary>
    protected override async Task<BioAuthenticationSessionModel> ToModelAsync(BioAuthenticationSession session)
    {
        return await this.scopedModelConverter.ToModelAsync(session, model =>
        {
            this.bioLivenessService.InitializeLivenessSessionModel(session, model);
            model.FaceAuthenticationProvider = session.FaceAuthenticationProvider;
            model.Failure = session.Failure;
            model.SubjecId = session.SubjectId;
        });
    }

    protected override async Task<BioSessionSensitiveDataSummaryModel> GetSessionSensitiveDataSummaryAsync(BioAuthenticationSession session)
    {
        // Native sessions take the face from their stored image blob; Face stays null when no
        // version-1 face image exists. Other sessions take it from the last face captured during
        // the liveness session.
        if (session.InteractionMethod == BioSessionInteractionMethods.Native)
        {
            await this.bioSessionsRepository.LoadDatablobsAsync(session);
            var image = session.DataBlobs.FirstOrDefault(d => d.Type == BioSessionDataBlobTypes.FaceImage && d.Version >= 1);
            var sensitiveData = new BioSessionSensitiveDataSummaryModel()
            {
                Face = image == null ? null : new BioSensitiveFaceDataModel()
                {
                    ImageUrl = this.bioSensitiveDataService.GetUrlFromDataBlob(image),
                },
            };
            return sensitiveData;
        }
        else
        {
            var sensitiveData = new BioSessionSensitiveDataSummaryModel()
            {
                Face = await this.bioLivenessService.GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session),
            };
            return sensitiveData;
        }
    }
}
