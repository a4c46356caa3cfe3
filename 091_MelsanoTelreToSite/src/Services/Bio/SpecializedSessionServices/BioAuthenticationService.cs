/*
 * Runs face authentication sessions for an existing bio subject. PrepareSessionAsync attaches the
 * subject, decides whether a non-matching face gets external verification, and picks the face
 * authentication provider. A capture then arrives as a programmatic 2D image, a FortFace SDK
 * capture or a FaceTec 3D liveness result. Each capture is matched against the subject's stored
 * face, and the outcome is written onto the session entity (Success, Failure, ManualValidation),
 * which is the state every step reads and writes. Because later steps branch on
 * FaceAuthenticationProvider, PrepareSessionAsync must run before any capture is processed, and
 * FinishSessionAsync stamps the end date, stores the result face and saves.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Authentications;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio.ManualValidation;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using BioAuthenticationSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioAuthenticationSessionModel;

namespace Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;

public class BioAuthenticationService : SpecializedBioSessionServiceBase<BioAuthenticationSession, BioAuthenticationSessionModel>
{
	/// <summary>
	/// Supplies the defaults used wherever a subscription leaves a setting null, through the `sub.X
	/// ?? bioConfig.Value.X` pattern.
	/// </summary>
	private readonly IOptions<BioConfig> bioConfig;
	private readonly ICombProvider combProvider;
	private readonly ITimeProvider timeProvider;
	private readonly AppDbContext dbContext;
	private readonly BioSessionsRepository bioSessionsRepository;
	private readonly FaceTecRepository faceTecRepository;
	private readonly FaceTecService faceTecService;
	private readonly BioFaceMatchingService bioFaceMatchingService;
	private readonly SubscriptionCache subscriptionCache;
	private readonly FortFaceService fortFaceService;
	private readonly BioSubjectsRepository bioSubjectsRepository;
	private readonly RequestContext requestContext;
	private readonly ScopedModelConverter scopedModelConverter;
	private readonly BioLivenessService bioLivenessService;
	private readonly BioSensitiveDataService bioSensitiveDataService;
	private readonly BioIdentityVerificationService bioIdentityVerificationService;
	private readonly BioSubjectsService bioSubjectsService;
	private readonly BioSessionTransactionService bioSessionTransactionService;
	private readonly IBioManualValidationService bioManualValidationService;
	private readonly BioManualValidationWaitEstimateService bioManualValidationWaitEstimateService;

	public BioAuthenticationService(
		IOptions<BioConfig> bioConfig,
		ICombProvider combProvider,
		ITimeProvider timeProvider,
		AppDbContext dbContext,
		BioSessionsRepository bioSessionsRepository,
		FaceTecRepository faceTecRepository,
		FaceTecService faceTecService,
		BioFaceMatchingService bioFaceMatchingService,
		SubscriptionCache subscriptionCache,
		FortFaceService fortFaceService,
		BioSubjectsRepository bioSubjectsRepository,
		RequestContext requestContext,
		ScopedModelConverter scopedModelConverter,
		BioLivenessService bioLivenessService,
		BioSensitiveDataService bioSensitiveDataService,
		BioIdentityVerificationService bioIdentityVerificationService,
		BioSubjectsService bioSubjectsService,
		BioSessionTransactionService bioSessionTransactionService,
		IBioManualValidationService bioManualValidationService,
		BioManualValidationWaitEstimateService bioManualValidationWaitEstimateService)
	{
		this.bioConfig = bioConfig;
		this.combProvider = combProvider;
		this.timeProvider = timeProvider;
		this.dbContext = dbContext;
		this.bioSessionsRepository = bioSessionsRepository;
		this.faceTecRepository = faceTecRepository;
		this.faceTecService = faceTecService;
		this.bioFaceMatchingService = bioFaceMatchingService;
		this.subscriptionCache = subscriptionCache;
		this.fortFaceService = fortFaceService;
		this.bioSubjectsRepository = bioSubjectsRepository;
		this.requestContext = requestContext;
		this.scopedModelConverter = scopedModelConverter;
		this.bioLivenessService = bioLivenessService;
		this.bioSensitiveDataService = bioSensitiveDataService;
		this.bioIdentityVerificationService = bioIdentityVerificationService;
		this.bioSubjectsService = bioSubjectsService;
		this.bioSessionTransactionService = bioSessionTransactionService;
		this.bioManualValidationService = bioManualValidationService;
		this.bioManualValidationWaitEstimateService = bioManualValidationWaitEstimateService;
	}

	/// <summary>
	/// A passed subject wins over subjectReference; only one of them is needed. The session is
	/// updated in place and is not saved here.
	/// </summary>
	public async Task PrepareSessionAsync(BioAuthenticationSession session, BioSubjectReference? subjectReference = null, BioSubject? subject = null)
	{

		Subscription subscription = await subscriptionCache.GetAsync(session.SubscriptionId);
		// Runs only when no subject was given; the required lookup resolves it from
		// subjectReference.
		subject ??= await bioSubjectsService.GetRequiredBioSubjectAsync(subjectReference);
		// Loads subject.FaceTecSubject before the provider choice below, which counts whether it
		// is present.
		await faceTecRepository.LoadFaceTecSubjectAsync(subject);

		session.SubjectIdentifier = subject.Identifier;
		session.Subject = subject;
		// A non-null subscription setting overrides the config default. The flag is only ever set
		// to true here, so a session already flagged stays flagged.
		if (subscription.AuthenticationVerifyFaceIdentityExternallyOnNoMatch ?? bioConfig.Value.AuthenticationVerifyFaceIdentityExternallyOnNoMatch)
		{
			session.VerifyFaceIdentityExternallyOnNoMatch = true;
		}
		await bioIdentityVerificationService.PrepareSessionAsync(session, new FaceIdentityVerificationRequestDto
		{
			VerifyFaceIdentityExternally = session.VerifyFaceIdentityExternallyOnNoMatch
		});
		// Counts two conditions: FaceTec liveness and a stored FaceTec subject. With both present
		// the count is 2, giving FortFace. With exactly one the count is 1, giving FaceTec. With
		// neither it is 0, giving Both. For example, 2D liveness plus a subject with a FaceTec
		// face map gives 0+1=1, which is FaceTec.
		session.FaceAuthenticationProvider = ((session.FaceLivenessProvider == FaceLivenessProviders.FaceTec ? 1 : 0) + (subject.FaceTecSubject != null ? 1 : 0)) switch
		{
			1 => FaceAuthenticationProviders.FaceTec,
			2 => FaceAuthenticationProviders.FortFace,
			_ => FaceAuthenticationProviders.Both
		};
	}

	/// <summary>
	/// Called at the end of each path that reaches an outcome. Pass saveChanges false to leave the
	/// save to the caller.
	/// </summary>
	protected override async Task FinishSessionAsync(BioAuthenticationSession authentication, bool saveChanges = true)
	{
		if (!authentication.Success)
		{
			// A failed session with no provider keeps a null Failure; one with a provider gets at
			// least Other.
			if (authentication.FaceAuthenticationProvider != null)
			{
				authentication.Failure ??= BioAuthenticationFailures.Other;
			}
		}

		// `??=` keeps an end date that SetFailureReason or the repository may already have set.
		authentication.DateEnded ??= timeProvider.Now;

		// Keeps the last captured face as the session's result blob only for capture-based
		// liveness providers, and only when the config asks for result data.
		if (authentication.FaceLivenessProvider?.GetFaceCaptureProvider() != null && bioConfig.Value.StoreResultDataForAuthenticationSessions)
		{
			LoadedFaceReference? face = await bioLivenessService.LoadLastCapturedFaceFromSessionAsync(authentication);
			if (face != null)
			{
				await bioSessionsRepository.StoreSessionResultBlobAsync(authentication, face);
			}
		}

		if (saveChanges)
		{
			await dbContext.SaveChangesAsync();
		}
	}

	/// <summary>
	/// Synchronous API authentication from a single uploaded image. The session is created,
	/// prepared, persisted and processed within this one call.
	/// </summary>
	public async Task<BioAuthenticationResponse> AuthenticateSubject2dAsync(BioSubject subject, BioAuthenticationRequest request)
	{
		BioAuthenticationSession authentication = new()
		{
			Id = combProvider.Create(),
			InteractionMethod = BioSessionInteractionMethods.Programmatic2d,
			PlatformPreference = BioSessionPlatformPreferences.Mobile,
			FaceLivenessProvider = request.CheckLiveness2d ? FaceLivenessProviders.Liveness2d : null,
			IdentificationDocumentProvider = null,
			MatchFaceToDocument = null,
			DateCreated = timeProvider.Now,
			SubscriptionId = subject.SubscriptionId,
			AgentId = requestContext.Agent.Id,
			DateStarted = timeProvider.Now
		};

		// Transaction limits are checked before anything is added or stored, so a rejected call
		// leaves no session behind.
		await bioSessionTransactionService.EnsureSessionTransactionLimitsNotReachedAsync(authentication);
		await PrepareSessionAsync(authentication, subject: subject);
		await bioSessionsRepository.AddSessionAsync(authentication);
		// The uploaded image is stored before processing, so it is kept even when matching throws.
		await bioSessionsRepository.StoreDataBlobV1Async(authentication, BioSessionDataBlobTypes.LivenessFaceImage, request.FaceImage.Content, request.FaceImage.ContentType);

		try
		{
			// On an exception the error is recorded on the session and rethrown, so
			// FinishSessionAsync is never reached for that session.
			await process2dAuthenticationAsync(authentication, new LoadedFaceReference { Image = request.FaceImage });
		}
		catch (Exception ex)
		{
			await bioSessionsRepository.TryPersistServerErrorAsync(authentication, ex);
			throw;
		}
		await FinishSessionAsync(authentication);

		return new BioAuthenticationResponse
		{
			Failure = authentication.Failure,
			SessionId = authentication.Id
		};
	}

	/// <summary>
	/// The FortFace liveness result is returned to the SDK. A captured face is matched immediately,
	/// and a failed match turns the response into a failure that ends the SDK flow.
	/// </summary>
	protected override async Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioAuthenticationSession authentication, FortFaceSdkLivenessRequest request)
	{
		FortFaceSdkLivenessResult livenessResult = await fortFaceService.ProcessSdkLivenessAsync(authentication, request, returnCapturedPhoto: true);
		FortFaceSdkLivenessResponse response = livenessResult.Response;

		if (livenessResult.CapturedFace != null)
		{
			await process2dAuthenticationAsync(authentication, livenessResult.CapturedFace);
			// Only a session marked failed changes the response; a probe rejected without ending
			// the session leaves the SDK's own result intact.
			if (authentication.Failed)
			{
				response.Success = false;
				response.BioSessionFailed = true;
			}
		}

		// Saves the session state but does not call FinishSessionAsync, so DateEnded and the
		// result blob are not set here.
		await dbContext.SaveChangesAsync();
		return response;
	}

	/// <summary>
	/// Chooses the FaceTec SDK step from the provider set at preparation. FortFace asks for
	/// liveness plus a 3D-to-3D match against the stored face map; FaceTec asks for liveness alone,
	/// with matching done afterwards on the server.
	/// </summary>
	protected override Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync(BioAuthenticationSession authentication)
	{
		if (authentication.FaceLivenessProvider != FaceLivenessProviders.FaceTec)
		{
			throw new InvalidOperationException("No FaceTec liveness action is pending for this session");
		}

		switch (authentication.FaceAuthenticationProvider)
		{
			case FaceAuthenticationProviders.FortFace:
				return Task.FromResult(FaceTecV10SdkActions.Start3DLivenessThen3DFaceMatch);
			case FaceAuthenticationProviders.FaceTec:
				return Task.FromResult(FaceTecV10SdkActions.Start3DLiveness);
			// Both is not reachable with FaceTec liveness under the counting at
			// PrepareSessionAsync, so it is rejected.
			default:
				throw new NotSupportedException();
		}
	}

	/// <summary>
	/// For the FortFace provider, loads the subject's current FaceTec face map and puts its bytes
	/// into the server request so FaceTec can match 3D to 3D. It also records the subject and map
	/// on the context for HandleFaceTecLiveness3dResultAsync. Other providers send liveness only.
	/// </summary>
	protected override async Task PrepareFaceTecLiveness3dRequestAsync(BioAuthenticationSession authentication, FaceTecSessionRequestProcessor context)
	{
		if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.FortFace)
		{
			await bioSessionsRepository.LoadAuthenticationSubjectAsync(authentication);

			FaceTecSubject faceTecSubject = authentication.Subject.FaceTecSubject ?? throw new InvalidOperationException();
			// `CurrentFaceMapId!.Value` throws InvalidOperationException when the subject has no
			// current face map.
			FaceTecFaceMap faceMap = await faceTecRepository.GetRequiredFaceMapAsync(faceTecSubject.CurrentFaceMapId!.Value);

			if (faceMap?.HasBlob != true)
			{
				throw new InvalidOperationException();
			}
			byte[] faceMapBytes = (await faceTecRepository.GetFaceMapBlobAsync(faceMap)).FaceMap ?? throw new InvalidOperationException();

			context.AuthenticationSubject = faceTecSubject;
			context.PreviousFaceMap = faceMap;
			context.ServerRequest.FaceMap = faceMapBytes;
		}
	}

	/// <summary>
	/// Turns a FaceTec 3D attempt into an authentication outcome. It builds the captured face from
	/// the attempt data, decides success, no-match or undecided per provider, and on success stores
	/// the new face map for the subject.
	/// </summary>
	protected override async Task HandleFaceTecLiveness3dResultAsync(BioAuthenticationSession authentication, FaceTecSessionRequestProcessor context)
	{
		await bioSessionsRepository.LoadAuthenticationSubjectAsync(authentication);

		BioSubject subject = authentication.Subject;
		FaceTecSession faceTecSession = context.FaceTecSession;
		FaceTecSubject? currentFaceTecSubject = context.AuthenticationSubject;
		// This cast throws InvalidCastException if the processor stored another attempt data type.
		FaceTecV10Liveness3dAttemptStorageData faceTecStorageData = (FaceTecV10Liveness3dAttemptStorageData)context.AttemptStorageData;

		LoadedFaceReference capturedFace = new()
		{
			FaceTecFaceMapBytes = faceTecStorageData.FaceMap,
			Image = new BlobModel
			{
				Content = faceTecStorageData.AuditTrailImage,
				ContentType = FaceTecContentTypes.FaceTecLivenessAuditTrailImageContentType
			},
			OriginFaceTecSession = faceTecSession
		};

		if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.FortFace)
		{
			// For FortFace the same attempt data is the Match3d3d subtype, which carries the match
			// success and liveness status.
			FaceTecV10Liveness3dMatch3d3dAttemptStorageData faceTecStorage = (FaceTecV10Liveness3dMatch3d3dAttemptStorageData)context.AttemptStorageData;
			if (faceTecStorage.Success)
			{
				// A successful match must carry a face map, because the success path below
				// registers it as the subject's new map.
				if (faceTecStorageData.FaceMap == null)
				{
					throw new ApiException(ErrorCodesV2.FaceTecV10ResponseMissingFaceMap, "Match3d3d response does not contain FaceMap");
				}
				faceTecSession.AuthenticationSubject = currentFaceTecSubject;
				faceTecSession.DateSucceeded = timeProvider.Now;
				setSessionSuccess(authentication);
			}
			else if (faceTecStorage.LivenessStatus == FaceTecV10LivenessStatus.LIVENESS_PROVEN)
			{
				await handleNoMatchAsync(authentication, capturedFace);
			}
		}

		// FaceTec provider: FaceTec only proved liveness, so the captured face is matched here
		// against the subject's stored reference.
		if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.FaceTec)
		{
			LoadedFaceReference reference = await bioSubjectsService.LoadSubjectFaceReferenceAsync(authentication.Subject);
			await matchAndApplyResultAsync(authentication, context.Subscription, reference, capturedFace);
		}

		if (authentication.Success)
		{
			if (bioConfig.Value.UpdateSubjectFaceOnLiveness3dAuthentications)
			{
				await bioSubjectsService.UpdateBioSubjectFaceAsync(subject, authentication, capturedFace);
			}
			// The context's subject is set only by PrepareFaceTecLiveness3dRequestAsync for
			// FortFace. Without it a new FaceTec subject is created; with it the new map is
			// registered and the previous one marked for deletion.
			if (context.AuthenticationSubject == null)
			{
				await faceTecService.CreateFaceTecSubjectAsync(subject, faceTecSession, faceMap: capturedFace.FaceTecFaceMapBytes!, auditTrailImage: capturedFace.Image.Content);
			}
			else
			{
				await faceTecService.RegisterFaceMapAsync(capturedFace.FaceTecFaceMapBytes!, capturedFace.Image.Content, subject.FaceTecSubject!, faceTecSession.EncryptionKeyId, null);
				context.DeletePreviousFaceMap = true;
			}
		}

		// The SDK is told the session is over only once an outcome exists. A still-undecided
		// attempt keeps the session open for another capture; a session waiting for the manual
		// validation's verdict has its capture done, not its outcome.
		if (authentication.Success || authentication.Failed)
		{
			context.SdkResponse.SessionEnded = true;
			context.SdkResponse.LivenessComplete = true;
		}
		else if (authentication.ManualValidation != null)
		{
			context.SdkResponse.LivenessComplete = true;
		}
	}

	/// <summary>
	/// Matches one 2D probe face for the API and FortFace paths. An optional 2D liveness check runs
	/// first, then matching against the reference that the provider selects.
	/// </summary>
	private async Task process2dAuthenticationAsync(BioAuthenticationSession authentication, LoadedFaceReference face)
	{
		await bioSessionsRepository.LoadAuthenticationSubjectAsync(authentication);

		BioSubject subject = authentication.Subject;

		if (authentication.FaceLivenessProvider == FaceLivenessProviders.Liveness2d)
		{
			// A face that fails liveness ends the session with LivenessFailed and is never
			// matched.
			bool isLive = await faceTecService.CheckLiveness2dAsync(face.Image);
			if (!isLive)
			{
				SetFailureReason(authentication, BioAuthenticationFailures.LivenessFailed);
				return;
			}
		}

		Subscription sub = await subscriptionCache.GetAsync(authentication.SubscriptionId);
		if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.FaceTec)
		{
			// FaceTec provider: the reference is the subject's current 3D face map and the probe
			// is the 2D image.
			FaceTecFaceMap faceMap = await faceTecRepository.GetRequiredFaceMapAsync(subject.FaceTecSubject!.CurrentFaceMapId!.Value);
			FaceTecFaceMapJsonStorageData faceMapBlob = await faceTecRepository.GetFaceMapBlobAsync(faceMap);

			await matchAndApplyResultAsync(authentication, sub, reference: new LoadedFaceReference
			{
				FaceMap = faceMap,
				FaceTecFaceMapBytes = faceMapBlob.FaceMap
			}, face);
		}
		else if (authentication.FaceAuthenticationProvider == FaceAuthenticationProviders.Both)
		{
			// Both provider: the subject has no FaceTec face map, so the reference is its stored
			// face image and blob.
			BioSubjectFaceImageAndBlob imageAndBlob = await bioSubjectsRepository.GetBioSubjectFaceAndBlobAsync(subject);

			await matchAndApplyResultAsync(authentication, sub, reference: new LoadedFaceReference
			{
				Image = imageAndBlob.Blob,
				SubjectFaceImage = imageAndBlob.Entity,
			}, face);
		}
		else
		{
			// The FortFace provider requires FaceTec 3D liveness, which this 2D path never
			// handles.
			throw new InvalidOperationException();
		}
	}

	/// <summary>
	/// Resolves quality and threshold and runs the match, then applies it. Resolving low quality
	/// also writes the flag onto the session.
	/// </summary>
	private async Task matchAndApplyResultAsync(BioAuthenticationSession authentication, Subscription sub, LoadedFaceReference reference, LoadedFaceReference probe)
	{
		bool lowQuality = resolveLowQuality(authentication, sub);
		// The threshold depends on the match type the two faces produce: 3D-to-2D or 2D-to-2D.
		// Each takes the subscription value first and falls back to config.
		int configuredMinMatchLevel = BioFaceMatchingService.Classify(reference, probe) == FaceMatchingTypes.Match3d2d
			? sub.AuthenticationFaceTecMatch3d2dMinMatchLevel ?? bioConfig.Value.AuthenticationFaceTecMatch3d2dMinMatchLevel
			: sub.AuthenticationFaceTecMatch2d2dMinMatchLevel ?? bioConfig.Value.AuthenticationFaceTecMatch2d2dMinMatchLevel;
		int minMatchLevel = resolveMinMatchLevel(authentication, lowQuality, configuredMinMatchLevel);

		FaceMatchResult result = await bioFaceMatchingService.MatchAsync(reference, probe, minMatchLevel, lowQuality);
		await ApplyMatchResultAsync(authentication, result, minMatchLevel, probe);
	}

	/// <summary>
	/// Checks run in order. An unprocessed match ends with Other. Success needs both the flag and a
	/// level at or above the minimum: level 6 against a minimum of 5 passes, and level 4 fails. A
	/// bad stored reference image is reported before a bad probe, and only then is the face treated
	/// as not matching.
	/// </summary>
	public async Task ApplyMatchResultAsync(BioAuthenticationSession authentication, FaceMatchResult result, int minMatchLevel, LoadedFaceReference face)
	{
		if (!result.WasProcessed)
		{
			SetFailureReason(authentication, BioAuthenticationFailures.Other);
			return;
		}
		if (result.Success && result.MatchLevel >= minMatchLevel)
		{
			setSessionSuccess(authentication);
		}
		else if (result.ReferenceImageStatus != null && result.ReferenceImageStatus != ImageProcessingStatusEnumInt.FACE_FOUND_WITH_SUFFICIENT_QUALITY)
		{
			SetFailureReason(authentication, BioAuthenticationFailures.NoFaceDetectedStored);
		}
		else if (result.ProbeImageStatus != null && result.ProbeImageStatus != ImageProcessingStatusEnumInt.FACE_FOUND_WITH_SUFFICIENT_QUALITY)
		{
			if (authentication.InteractionMethod == BioSessionInteractionMethods.Programmatic2d)
			{
				SetFailureReason(authentication, BioAuthenticationFailures.NoFaceDetectedOnApi);
			}
			else
			{
				// Interactive sessions record NoFaceDetected without ending, so the user can
				// capture again. API calls end, because they have no second image.
				SetFailureReason(authentication, BioAuthenticationFailures.NoFaceDetected, markAsEnded: false);
			}
		}
		else
		{
			await handleNoMatchAsync(authentication, face);
		}
	}

	/// <summary>
	/// A face that does not match goes to the NoMatch strategy: external verification, or manual
	/// validation where the subscription has it (the session then waits for the analysts' verdict),
	/// or the failure. A programmatic 2D call ends with its single image, so no one waits there.
	/// </summary>
	private async Task handleNoMatchAsync(BioAuthenticationSession authentication, LoadedFaceReference face)
	{
		// `&&` skips the subscription lookup for programmatic 2D sessions, which never use manual
		// validation.
		bool manualValidation = authentication.InteractionMethod != BioSessionInteractionMethods.Programmatic2d
			&& await bioManualValidationService.AreManualValidationsEnabledForSubscriptionAsync(authentication.SubscriptionId);
		switch (BioNoMatchStrategyResolver.Resolve(authentication.VerifyFaceIdentityExternallyOnNoMatch, manualValidation))
		{
			case BioNoMatchStrategies.ExternalVerification:
				await verifyFaceIdentityExternallyAsync(authentication, face);
				break;
			case BioNoMatchStrategies.ManualValidation:
				await bioManualValidationService.EnqueueAsync(authentication);
				break;
			default:
				SetFailureReason(authentication, BioAuthenticationFailures.FaceNotMatching);
				break;
		}
	}

	/// <summary>
	/// The waiting session follows its manual validation: the validation's deadlines are enforced,
	/// and once resolved the session ends with it (approved: success; otherwise the face stays not
	/// matching). While it is open, returns the estimated wait (null when none can be made).
	/// </summary>
	public async Task<TimeSpan?> FollowManualValidationAsync(BioAuthenticationSession authentication)
	{
		// Returns null both when the feature is disabled and when the session has already ended,
		// so null does not by itself mean an outcome was just reached.
		if (!bioConfig.Value.ManualValidation.Enabled || authentication.IsEnded)
		{
			return null;
		}
		// Deadlines are enforced first, so an expired validation can already be terminal when it
		// is read below.
		await bioManualValidationService.EnforceTimeoutsForSessionAsync(authentication);
		BioManualValidation? validation = authentication.ManualValidation;
		if (validation == null)
		{
			return null;
		}
		if (!validation.IsTerminal)
		{
			return await bioManualValidationWaitEstimateService.GetEstimatedRemainingTimeAsync(validation);
		}
		if (validation.Status == BioManualValidationStatuses.Approved)
		{
			setSessionSuccess(authentication);
		}
		else
		{
			SetFailureReason(authentication, BioAuthenticationFailures.FaceNotMatching);
		}
		// Ends and saves the session with the outcome taken from the validation; later calls
		// return null at the IsEnded check.
		await FinishSessionAsync(authentication);
		return null;
	}

	/// <summary>
	/// Subscription value over config. It only ever sets UsedLowQualityMatching to true, marking on
	/// the session that the looser matching was used.
	/// </summary>
	private bool resolveLowQuality(BioAuthenticationSession authentication, Subscription sub)
	{
		bool lowQuality = sub.UseLowQualityFaceAuthentication ?? bioConfig.Value.UseLowQualityFaceAuthentication;
		if (lowQuality)
		{
			authentication.UsedLowQualityMatching = true;
		}
		return lowQuality;
	}

	/// <summary>
	/// Low quality caps the threshold at 5 and records the cap on the session. For example, a
	/// configured 7 becomes 5 with UsedLowerMatchLevel 5, while a configured 4 stays 4 and records
	/// nothing.
	/// </summary>
	private int resolveMinMatchLevel(BioAuthenticationSession authentication, bool lowQuality, int configuredMinMatchLevel)
	{
		if (lowQuality && configuredMinMatchLevel > 5)
		{
			authentication.UsedLowerMatchLevel = 5;
			return 5;
		}
		return configuredMinMatchLevel;
	}

	/// <summary>
	/// Runs the external identity verification and turns its result into the session outcome.
	/// </summary>
	private async Task verifyFaceIdentityExternallyAsync(BioAuthenticationSession authentication, LoadedFaceReference face)
	{
		await bioIdentityVerificationService.ProcessFaceIdentityVerificationAsync(authentication, face);
		// The verification service is expected to have set a result; `!.Value` throws
		// InvalidOperationException if it is null.
		if (authentication.FaceIdentityVerificationResult!.Value != FaceIdentityVerificationResults.Success)
		{
			SetFailureReason(authentication, BioAuthenticationFailures.FaceIdentityVerificationFailed);
		}
		else
		{
			if (bioConfig.Value.AuthenticationUpdateSubjectFaceOnExternalFaceIdentityGoodMatch)
			{
				await bioSubjectsService.UpdateBioSubjectFaceAsync(authentication.Subject, authentication, face);
			}
			setSessionSuccess(authentication);
		}
	}

	/// <summary>
	/// Clears Failure as well, so an earlier non-ending failure such as NoFaceDetected does not
	/// stay on a successful session.
	/// </summary>
	private void setSessionSuccess(BioAuthenticationSession authentication)
	{
		authentication.Success = true;
		authentication.Failure = null;
	}

	/// <summary>
	/// With markAsEnded, the repository marks the session failed. Without it, only Failure is
	/// recorded and the session stays open for another attempt.
	/// </summary>
	public void SetFailureReason(BioAuthenticationSession authentication, BioAuthenticationFailures failure, bool markAsEnded = true)
	{
		if (markAsEnded)
		{
			bioSessionsRepository.SetSessionFailed(authentication, null, failure);
		}
		else
		{
			authentication.Failure = failure;
		}
	}

	/// <summary>
	/// The converter builds the shared model, and the callback adds liveness fields and the
	/// authentication-specific ones.
	/// </summary>
	protected override async Task<BioAuthenticationSessionModel> ToModelAsync(BioAuthenticationSession session)
	{
		return await scopedModelConverter.ToModelAsync(
			session,
			(BioAuthenticationSessionModel model) =>
			{
				bioLivenessService.InitializeLivenessSessionModel(session, model);
				model.FaceAuthenticationProvider = session.FaceAuthenticationProvider;
				model.Failure = session.Failure;
				model.SubjectId = session.SubjectId;
				model.FaceIdentityVerificationProvider = session.FaceIdentityVerificationProvider;
				model.FaceIdentityVerificationResult = session.FaceIdentityVerificationResult;
				model.VerifyFaceIdentityExternallyOnNoMatch = session.VerifyFaceIdentityExternallyOnNoMatch;
			}
		);
	}

	protected override async Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(BioAuthenticationSession session)
	{
		// Programmatic 2D sessions have no liveness capture history, so the image stored by
		// AuthenticateSubject2dAsync is read instead. Face is null when no version 1 or later blob
		// exists.
		if (session.InteractionMethod == BioSessionInteractionMethods.Programmatic2d)
		{
			await bioSessionsRepository.LoadDatablobsAsync(session);
			BioSessionDataBlob? faceImage = session.DataBlobs.FirstOrDefault(d => d.Type == BioSessionDataBlobTypes.LivenessFaceImage && d.Version >= 1);
			return new BioSessionSensitiveDataModel
			{
				Face = faceImage == null
					? null
					: new BioSensitiveFaceDataModel
					{
						ImageUrl = bioSensitiveDataService.GetUrlFromDataBlob(faceImage),
					},
			};
		}

		return new BioSessionSensitiveDataModel
		{
			Face = await bioLivenessService.GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session)
		};
	}

	/// <summary>
	/// Builds a status model for an authentication session only; other session types raise
	/// BioSessionTypeUnexpected.
	/// </summary>
	public BioAuthenticationSessionStatusModel GetAuthenticationSessionStatus(BioAuthenticationSession session)
	{
		if (session.Type != BioSessionTypes.AuthenticateFace)
		{
			throw new ApiException(ErrorCodesV2.BioSessionTypeUnexpected, "Identification document capture session expected");
		}
		return new()
		{
			SessionId = session.Id,
			Success = session.SuccessIfEnded,
			Failure = session.Failure,
			SubjectIdentifier = session.SubjectIdentifier,
			SubjectId = session.SubjectId,
			ResultDataAvailable = session.HasResultBlob
		};
	}

	/// <summary>Authentications have no result report.</summary>
	protected override Task GenerateResultReportAsync(BioAuthenticationSession session, Stream outStream, bool forceRegeneration) {
		// Every call throws, so callers must not request a result report for an authentication
		// session.
		throw new NotSupportedException();
	}
}
