/*
 * Runs biometric enrollment sessions, from preparing a session to creating the enrolled subject.
 * PrepareSessionAsync rejects an identifier that is already enrolled unless override is requested.
 * Face and document captures come in through the base-class hooks and are passed to FortFace,
 * FaceTec or the document-capture service. FinishSessionAsync and EnrollSubject2dAsync both run
 * processEnrollmentAsync, which records each outcome on the session, as a failure or as success,
 * and leaves saving to its caller. Summaries of sensitive data are read from subject images or
 * session blobs for server REST sessions, and from the liveness and document services for any
 * other session.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Enrollments;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Utils;
using Microsoft.Extensions.Options;
using RT.Comb;
using Melsano.TelreTo.Site.Services.FaceTec.Processors;
using Melsano.TelreTo.Site.Services.FortFace;
using Melsano.TelreTo.Site.Classes.FortFace;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioEnrollmentService : SpecializedBioSessionServiceBase<BioEnrollmentSession, BioEnrollmentSessionModel> {

	private readonly IOptions<BioConfig> _bioConfig;
	private readonly ICombProvider _combProvider;
	private readonly ITimeProvider _timeProvider;
	private readonly RequestContext _requestContext;
	private readonly AppDbContext _dbContext;
	private readonly BioSubjectsRepository _bioSubjectsRepository;
	private readonly BioSessionsRepository _bioSessionsRepository;
	private readonly BioIdentificationDocumentCaptureService _bioIdcpService;
	private readonly BioIdentityVerificationService _bioIdentityVerificationService;
	private readonly BioLivenessService _bioLivenessService;
	private readonly FaceTecService _faceTecService;
	/// <summary>
	/// Wrapped in Lazy, so the processor is only built the first time a FaceTec 3D capture is
	/// handled.
	/// </summary>
	private readonly Lazy<FaceTecEnrollment3dProcessor> _enrollment3dProcessor;
	private readonly FortFaceService _fortFaceService;
	private readonly SubscriptionCache _subscriptionCache;
	private readonly ScopedModelConverter _scopedModelConverter;
	private readonly BioSensitiveDataService _bioSensitiveDataService;
	private readonly BioSubjectsService _bioSubjectsService;

	public BioEnrollmentService(IOptions<BioConfig> bioConfig,
		ICombProvider combProvider,
		ITimeProvider timeProvider,
		RequestContext requestContext,
		AppDbContext dbContext,
		BioSubjectsRepository bioSubjectsRepository,
		BioSessionsRepository bioSessionsRepository,
		BioIdentificationDocumentCaptureService bioIdcpService,
		BioIdentityVerificationService bioIdentityVerificationService,
		BioLivenessService bioLivenessService,
		FaceTecService faceTecService,
		Lazy<FaceTecEnrollment3dProcessor> enrollment3dProcessor,
		FortFaceService fortFaceService,
		SubscriptionCache subscriptionCache,
		ScopedModelConverter scopedModelConverter,
		BioSensitiveDataService bioSensitiveDataService,
		BioSubjectsService bioSubjectsService
	) {
		_bioConfig = bioConfig;
		_combProvider = combProvider;
		_timeProvider = timeProvider;
		_requestContext = requestContext;
		_dbContext = dbContext;
		_bioSubjectsRepository = bioSubjectsRepository;
		_bioSessionsRepository = bioSessionsRepository;
		_bioIdcpService = bioIdcpService;
		_bioIdentityVerificationService = bioIdentityVerificationService;
		_bioLivenessService = bioLivenessService;
		_faceTecService = faceTecService;
		_enrollment3dProcessor = enrollment3dProcessor;
		_fortFaceService = fortFaceService;
		_subscriptionCache = subscriptionCache;
		_scopedModelConverter = scopedModelConverter;
		_bioSensitiveDataService = bioSensitiveDataService;
		_bioSubjectsService = bioSubjectsService;
	}


	/// <summary>
	/// Passes FortFace liveness requests straight to FortFaceService together with the session,
	/// with no enrollment-specific handling.
	/// </summary>
	protected override async Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioEnrollmentSession session, FortFaceSdkLivenessRequest request) {
		var lresponse = await _fortFaceService.ProcessFaceLivenessSessionRequestAsync(session, request);
		return lresponse;
	}

	/// <summary>
	/// Copies only the face scan and both audit trail images into a new client request, and sends
	/// the FaceTec API headers with the security token included.
	/// </summary>
	protected override async Task<FaceTecLiveness3dResponse> ProcessFaceTecCaptureAsync(BioEnrollmentSession session, FaceTecLiveness3dRequest request) {
		var subscription = await _subscriptionCache.GetAsync(session.SubscriptionId);

		var enrollResponse = await _enrollment3dProcessor.Value.ProcessRequestAsync(new(
			subscription: subscription,
			clientRequest: new() {
				AuditTrailImage = request.AuditTrailImage,
				FaceScan = request.FaceScan,
				LowQualityAuditTrailImage = request.LowQualityAuditTrailImage
			},
			headers: _requestContext.GetFaceTecApiHeaders(ignoreSecurityToken: false),
			faceTecSession: session,
			setSucceeded: context => {
				// The callback stamps DateSucceeded only when the FaceTec server response reports
				// success; a failed scan leaves it unchanged.
				if(context.ServerResponse.Success) {
					context.FaceTecSession.DateSucceeded = _timeProvider.Now;
				}
				return Task.CompletedTask;
			}
		));
		return enrollResponse;
	}

	/// <summary>
	/// When saveChanges is false the caller owns saving, so neither the server error nor the
	/// results are persisted here. The exception is always rethrown, so callers still see the
	/// failure.
	/// </summary>
	protected override async Task FinishSessionAsync(BioEnrollmentSession session, bool saveChanges = true) {
		try {
			await processEnrollmentAsync(session);
		}
		catch(Exception ex) {
			if(saveChanges) {
				await _bioSessionsRepository.TryPersistServerErrorAsync(session, ex);
			}
			throw;
		}

		if(saveChanges) {
			await _dbContext.SaveChangesAsync();
		}
	}

	/// <summary>
	/// Looks up the subject within the session's subscription. An existing match throws
	/// BioSubjectExists unless DangerousOverrideIfAlreadyEnrolled is set, and then identity
	/// verification preparation is delegated.
	/// </summary>
	public async Task PrepareSessionAsync(BioEnrollmentSession session, BioEnrollmentSessionRequestDto request) {
		var subscription = await _subscriptionCache.GetAsync(session.SubscriptionId);

		var existingSubject = await _bioSubjectsRepository.GetByIdentifierAsync(subscription.Id, session.SubjectIdentifier);
		if(existingSubject != null && !request.DangerousOverrideIfAlreadyEnrolled) {
			throw new ApiException(
				ErrorCodesV2.BioSubjectExists, $"A subject already exists with identifier '{session.SubjectIdentifier}'");
		}
		// Kept on the session because processEnrollmentAsync checks again for an existing subject
		// at finish time, and reads this flag to decide between deleting that subject and
		// throwing.
		session.OverrideIfAlreadyEnrolled = request.DangerousOverrideIfAlreadyEnrolled;

		await _bioIdentityVerificationService.PrepareSessionAsync(session, new FaceIdentityVerificationRequestDto {
			VerifyFaceIdentityExternally = request.VerifyFaceIdentityExternally
		});
	}

	/// <summary>
	/// Returns at once for a session that has already failed. A null face or document is loaded
	/// from the session's captures. Checks run in order: face present, document present if a
	/// provider is set, image quality, 2D liveness, identity verification. The first failed check
	/// ends the method with Failure set, and only a run that passes every check creates the
	/// subject.
	/// </summary>
	private async Task processEnrollmentAsync(BioEnrollmentSession enrollment, LoadedFaceReference? face = null, LoadedIdentificationDocumentReference? document = null) {
		if(enrollment.Failed) {
			return;
		}
		// Stays null unless the server REST quality check below runs, and it is passed through to
		// CreateBioSubjectAsync as is.
		int? faceSelfMatchLevel = null;

		face ??= await _bioLivenessService.LoadLastCapturedFaceFromSessionAsync(enrollment);

		// Mid-recovery failure state check
		if(face?.Image == null) {
			_bioSessionsRepository.SetSessionFailed(enrollment);
			enrollment.Failure ??= BioEnrollmentFailures.MissingFace;
			return;
		}

		// A missing document only fails the session when an IdentificationDocumentProvider is set;
		// otherwise enrollment continues without one.
		document ??= await _bioIdcpService.LoadCapturedDocumentFromSessionAsync(enrollment, true);

		// Mid-recovery failure state check
		if(document == null && enrollment.IdentificationDocumentProvider.HasValue) {
			_bioSessionsRepository.SetSessionFailed(enrollment);
			enrollment.Failure ??= BioEnrollmentFailures.MissingDocument;
			return;
		}

		// Only uploaded ServerRest faces that came from neither a FaceTec nor a FortFace session
		// get this check. The subscription's minimum match level wins over the config default.
		// This failure and the liveness failure below set DateEnded and Failure directly instead
		// of calling SetSessionFailed.
		if(enrollment.InteractionMethod == BioSessionInteractionMethods.ServerRest && face.OriginFaceTecSession == null && face.OriginFortFaceSession == null) {
			var subscription = await _subscriptionCache.GetAsync(enrollment.SubscriptionId);

			var checkResult = await _faceTecService.CheckImageQualityAsync(face.Image, subscription.Enrollment2dValidationFaceTecMinMatchLevel ?? _bioConfig.Value.Enrollment2dValidationFaceTecMinMatchLevel);
			if(!checkResult.Success) {
				enrollment.DateEnded = _timeProvider.Now;
				enrollment.Failure = BioEnrollmentFailures.InvalidFinalImage;
				return;
			}
			faceSelfMatchLevel = checkResult.SelfMatchLevel;
		}

		if(enrollment.FaceLivenessProvider == FaceLivenessProviders.FaceTec2d) {
			var validLiveness = await _faceTecService.CheckLiveness2dAsync(enrollment, face.Image);
			if(!validLiveness) {
				enrollment.DateEnded = _timeProvider.Now;
				enrollment.Failure = BioEnrollmentFailures.LivenessCheckFailed;
				return;
			}
		}

		if(enrollment.FaceIdentityVerificationProvider is not null) {
			await _bioIdentityVerificationService.ProcessFaceIdentityVerificationAsync(enrollment, face);
			// Assumes the verification call always sets a result; any value other than Consistent
			// fails the enrollment.
			if(enrollment.FaceIdentityVerificationResult!.Value != FaceIdentityVerificationResults.Consistent) {
				enrollment.Failure = BioEnrollmentFailures.IdentityVerificationFailed;
				_bioSessionsRepository.SetSessionFailed(enrollment);
				return;
			}
		}

		// Checked again because a subject may have been created since preparation. Without the
		// override this throws InvalidOperationException, which the callers record as a server
		// error. With the override the old subject is deleted but its stored blobs are kept.
		var existingSubject = await _bioSubjectsRepository.GetByIdentifierAsync(enrollment.SubscriptionId, enrollment.SubjectIdentifier);
		if(existingSubject != null) {
			if(enrollment?.OverrideIfAlreadyEnrolled != true) {
				throw new InvalidOperationException();
			}
			await _bioSubjectsService.DeleteSubjectAsync(existingSubject, deleteStoredBlobs: false);
		}

		await _bioSubjectsService.CreateBioSubjectAsync(enrollment, face, document, faceSelfMatchLevel);

		_bioSessionsRepository.SetSessionSucceeded(enrollment);
	}

	/// <summary>
	/// Builds a ServerRest session for the request's subscription from a single uploaded image,
	/// with no document provider. FaceTec 2D liveness is used only when CheckLiveness2d is set.
	/// PrepareSessionAsync can throw BioSubjectExists before the session is added, so nothing is
	/// stored in that case.
	/// </summary>
	public async Task<BioEnrollmentSession> EnrollSubject2dAsync(BioEnrollmentRequest request) {
		var subscriptionId = _requestContext.RequestSubscription!.Value.NormalSubscriptionId;

		var enrollment = new BioEnrollmentSession {
			Id = _combProvider.Create(),
			InteractionMethod = BioSessionInteractionMethods.ServerRest,
			PlatformPreference = BioSessionPlatformPreferences.Web,
			DateCreated = _timeProvider.Now,
			DateStarted = _timeProvider.Now,
			SubjectIdentifier = request.SubjectIdentifier,
			FaceLivenessProvider = request.CheckLiveness2d ? FaceLivenessProviders.FaceTec2d : null,
			IdentificationDocumentProvider = null,
			MatchFaceToDocument = null,
			SubscriptionId = subscriptionId
		};

		await PrepareSessionAsync(enrollment, new BioEnrollmentSessionRequestDto {
			DangerousOverrideIfAlreadyEnrolled = request.DangerousOverrideIfAlreadyEnrolled,
			VerifyFaceIdentityExternally = request.VerifyFaceIdentityExternally
		});

		// Added before processing so that error persistence and blob storage refer to a session
		// that is already tracked.
		await _bioSessionsRepository.AddSessionAsync(enrollment);

		try {
			await processEnrollmentAsync(enrollment, face: new LoadedFaceReference {
				Image = request.FaceImage
			});
		}
		catch(Exception ex) {
			await _bioSessionsRepository.TryPersistServerErrorAsync(enrollment, ex);
			throw;
		}

		// The uploaded image is kept as a session blob only on failure; for a successful session,
		// the summary looks for the image on the subject, found by origin session id.
		if(!enrollment.Success) {
			await _bioSessionsRepository.StoreDataBlobV1Async(enrollment, BioSessionDataBlobTypes.FaceImage, request.FaceImage.Content, request.FaceImage.ContentType);
		}
		await _dbContext.SaveChangesAsync();

		return enrollment;
	}

	/// <summary>
	/// ID scans are handled entirely by the document-capture service.
	/// </summary>
	protected override Task<FaceTecIdScanClientResponse> ProcessFaceTecIdScanAsync(BioEnrollmentSession session, FaceTecIdScanOnlyRequest request) {
		return _bioIdcpService.ProcessFaceTecIdScanAsync(session, request);
	}

	/// <summary>
	/// The converter callback fills in the liveness and document-capture fields, then copies the
	/// enrollment-specific fields onto the model.
	/// </summary>
	protected override async Task<BioEnrollmentSessionModel> ToModelAsync(BioEnrollmentSession session) {
		var model = await _scopedModelConverter.ToModelAsync<BioEnrollmentSessionModel>(session, model => {
			_bioLivenessService.InitializeLivenessSessionModel(session, model);
			_bioIdcpService.InitializeIdentificationDocumentCaptureSessionModel(session, model);
			model.Failure = session.Failure;
			model.EnrolledSubjectId = session.EnrolledSubjectId;
			model.OverrideIfAlreadyEnrolled = session.OverrideIfAlreadyEnrolled;
			model.MatchFaceToDocument = session.MatchFaceToDocument;
		});
		return model;
	}

	/// <summary>
	/// For ServerRest sessions, a successful session first uses the subject face image if its
	/// BlobVersion is at least 1. Otherwise it falls back to the session's own data blobs.
	/// </summary>
	protected override async Task<BioSessionSensitiveDataSummaryModel> GetSessionSensitiveDataSummaryAsync(BioEnrollmentSession session) {
		if(session.InteractionMethod == BioSessionInteractionMethods.ServerRest) {
			BioSubjectFaceImage? subjectFaceImage;
			if(session.Success) {
				var subjectFaceImages = await _bioSubjectsRepository.GetFaceImageByOriginSessionIdAsync(session.Id);
				subjectFaceImage = subjectFaceImages.FirstOrDefault();
				if(subjectFaceImage != null && subjectFaceImage.BlobVersion >= 1) {
					return new BioSessionSensitiveDataSummaryModel() {
						Face = new BioSensitiveFaceDataModel() {
							ImageUrl = _bioSensitiveDataService.GetUrlFromBioSubjectFaceImage(subjectFaceImage)
						},
					};
				}
			}

			await _bioSessionsRepository.LoadDatablobsAsync(session);

			// Blobs with Version 0, or no FaceImage blob at all, leave Face null in the summary.
			var faceDataBlob = session.DataBlobs.FirstOrDefault(d => d.Type == BioSessionDataBlobTypes.FaceImage && d.Version >= 1);
			return new BioSessionSensitiveDataSummaryModel() {
				Face = faceDataBlob is null ? null : new BioSensitiveFaceDataModel() {
					ImageUrl = _bioSensitiveDataService.GetUrlFromDataBlob(faceDataBlob)
				}
			};
		}
		else {
			// Sessions that are not ServerRest take their face from the last liveness capture and
			// their document from the document-capture service.
			return new BioSessionSensitiveDataSummaryModel() {
				Face = await _bioLivenessService.GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session),
				Document = await _bioIdcpService.GetCapturedDocumentSensitiveDataFromSessionAsync(session)
			};
		}
	}

}
