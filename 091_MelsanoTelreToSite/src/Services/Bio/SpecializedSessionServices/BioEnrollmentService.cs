/*
 * Runs biometric enrollment sessions from preparation to outcome. Preparation checks the subject
 * identifier against the subscription and any existing subject. Processing then validates the
 * captured face and optional document, runs quality, liveness, identity and duplicate checks, and
 * finally creates the subject and marks the session succeeded. Interactive sessions finish through
 * FinishSessionAsync, and REST 2D requests go through EnrollSubject2dAsync; both funnel into
 * processEnrollmentAsync. Most check failures are recorded on the session instead of being thrown.
 * Changes pile up on the shared AppDbContext until a save runs, which for the finish and REST
 * paths happens only when saveChanges is true. The class also builds dashboard models, polling
 * status and sensitive-data summaries for enrollment sessions.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Enrollments;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BioEnrollmentSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioEnrollmentSessionModel;

namespace Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices
{
    /// <summary>
    /// Supplies the enrollment-specific overrides of the generic session service hooks, plus public
    /// entry points for preparing, running and reporting enrollments.
    /// </summary>
    public class BioEnrollmentService : SpecializedBioSessionServiceBase<BioEnrollmentSession, BioEnrollmentSessionModel>
    {
        private readonly ILogger<BioEnrollmentService> _logger;
        /// <summary>
        /// Supplies the defaults used whenever the subscription leaves a setting null, such as the
        /// FaceTec minimum match level and duplicate identification.
        /// </summary>
        private readonly IOptions<BioConfig> _bioConfig;
        private readonly ICombProvider _combProvider;
        private readonly ITimeProvider _timeProvider;
        private readonly RequestContext _requestContext;
        /// <summary>
        /// Session changes made here are written by calling SaveChangesAsync on this context at the
        /// end of each flow, unless the caller asks to save itself.
        /// </summary>
        private readonly AppDbContext _dbContext;
        private readonly BioSubjectsRepository _bioSubjectsRepository;
        private readonly BioSessionsRepository _bioSessionsRepository;
        private readonly BioIdentificationDocumentCaptureService _bioIdcpService;
        private readonly BioIdentityVerificationService _bioIdentityVerificationService;
        private readonly BioLivenessService _bioLivenessService;
        private readonly FaceTecService _faceTecService;
        private readonly FortFaceService _fortFaceService;
        private readonly SubscriptionCache _subscriptionCache;
        private readonly ScopedModelConverter _scopedModelConverter;
        private readonly BioSensitiveDataService _bioSensitiveDataService;
        private readonly BioIdentificationService _bioIdentificationService;
        private readonly BioSubjectsService _bioSubjectsService;
        private readonly BioSessionTransactionService _bioSessionTransactionService;

        /// <summary>
        /// Every dependency is injected and stored as given; nothing is resolved lazily.
        /// </summary>
        public BioEnrollmentService(ILogger<BioEnrollmentService> logger, IOptions<BioConfig> bioConfig, ICombProvider combProvider, ITimeProvider timeProvider, RequestContext requestContext, AppDbContext dbContext, BioSubjectsRepository bioSubjectsRepository, BioSessionsRepository bioSessionsRepository, BioIdentificationDocumentCaptureService bioIdcpService, BioIdentityVerificationService bioIdentityVerificationService, BioLivenessService bioLivenessService, FaceTecService faceTecService, FortFaceService fortFaceService, SubscriptionCache subscriptionCache, ScopedModelConverter scopedModelConverter, BioSensitiveDataService bioSensitiveDataService, BioIdentificationService bioIdentificationService, BioSubjectsService bioSubjectsService, BioSessionTransactionService bioSessionTransactionService)
        {
            _logger = logger;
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
            _fortFaceService = fortFaceService;
            _subscriptionCache = subscriptionCache;
            _scopedModelConverter = scopedModelConverter;
            _bioSensitiveDataService = bioSensitiveDataService;
            _bioIdentificationService = bioIdentificationService;
            _bioSubjectsService = bioSubjectsService;
            _bioSessionTransactionService = bioSessionTransactionService;
        }

        /// <inheritdoc />
        protected override async Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioEnrollmentSession session, FortFaceSdkLivenessRequest request)
        {
            // The result carries the response to return, the FortFace session entity and, when one
            // was captured, the captured face.
            var result = await _fortFaceService.ProcessSdkLivenessAsync(session, request, true);
            var response = result.Response;
            // The image quality check runs only when a face was captured; otherwise the SDK
            // response is returned as is after the save below.
            if (result.CapturedFace != null)
            {
                ImageQualityCheckResult qualityCheckResult = null;
                try
                {
                    // The subscription's minimum match level wins, and the configured default
                    // applies only when it is null.
                    var sub = await _subscriptionCache.GetAsync(session.SubscriptionId);
                    qualityCheckResult =
                        await _faceTecService.CheckImageQualityAsync(result.CapturedFace.Image,
                            sub.Enrollment2dValidationFaceTecMinMatchLevel ?? _bioConfig.Value
                                .Enrollment2dValidationFaceTecMinMatchLevel);
                    // Stored on the FortFace session so that processEnrollmentAsync can later
                    // reuse FaceSelfMatchLevel through OriginFortFaceSession instead of checking
                    // again.
                    result.Session.FaceSelfMatchLevel = qualityCheckResult.SelfMatchLevel;
                    result.Session.FaceSelfMatchSuccess = qualityCheckResult.Success;
                }
                catch (Exception e)
                {
                    // An exception from the subscription lookup or the quality check is not
                    // rethrown. It fails the whole bio session with ImageQualityCheckFailed and
                    // flags the response.
                    result.Session.FaceSelfMatchSuccess = false;
                    _logger.LogError(e,
                        "An error occurred while processing fort face image quality for {FortFaceSessionId} on BioSession {BioSessionId}",
                        result.Session.Id, session.Id);
                    _bioSessionsRepository.SetSessionFailed(session,
                        BioSessionAbortReasons.ImageQualityCheckFailed);
                    response.BioSessionFailed = true;
                }
                // Both a rejected check and an exception (which leaves the result null) reach this
                // branch; only an explicit true keeps Success unchanged.
                if (qualityCheckResult?.Success != true)
                {
                    response.Success = false;
                }
            }
            // Saves in every case, persisting the FortFace session fields and any failure state
            // set above.
            await _dbContext.SaveChangesAsync();
            return response;
        }

        /// <inheritdoc />
        protected override async Task FinishSessionAsync(BioEnrollmentSession session, bool saveChanges = true)
        {
            // If processing throws, the server error is persisted only when this method owns the
            // save, and the exception is then rethrown to the caller.
            try
            {
                await processEnrollmentAsync(session);
            }
            catch (Exception e)
            {
                if (saveChanges)
                {
                    await _bioSessionsRepository.TryPersistServerErrorAsync(session, e);
                }
                throw;
            }

            // Failed sessions keep whatever face and document were captured when configured;
            // successful ones already had their result blob stored inside processEnrollmentAsync
            // under the same setting.
            if (!session.Success && _bioConfig.Value.StoreResultDataForEnrollmentSessions)
            {
                await storePartialCapturedDataAsync(session);
            }

            // With saveChanges false, persisting the processed session is left to the caller.
            if (saveChanges)
            {
                await _dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Collects partial captures for a failed session and writes a result blob only if at least
        /// one of face or document is found.
        /// </summary>
        private async Task storePartialCapturedDataAsync(BioEnrollmentSession session)
        {
            // A face is loaded only when the liveness provider exposes a face capture provider.
            var face = session.FaceLivenessProvider?.GetFaceCaptureProvider() != null ? await _bioLivenessService.LoadLastCapturedFaceFromSessionAsync(session, false) : null;
            var document = session.IdentificationDocumentProvider != null ?
                await _bioIdcpService.LoadCapturedDocumentFromSessionAsync(session, false) : null;
            if (face != null || document != null)
            {
                await _bioSessionsRepository.StoreSessionResultBlobAsync(session, face, document);
            }
        }

        /// <summary>
        /// Must run before the session is added. It records the validated identifier format,
        /// rejects an already enrolled identifier unless override is requested, and prepares
        /// external identity verification.
        /// </summary>
        public async Task PrepareSessionAsync(BioEnrollmentSession session, BioEnrollmentSessionRequestDto request)
        {
            // Load the subscription that will be consumed by this request
            var sub = await _subscriptionCache.GetAsync(session.SubscriptionId);
            // Is the subject identifier format allowed for the subscription
            session.SubjectIdentifierFormat = _bioSubjectsService.ValidateSubjectIdentifier(sub, session.SubjectIdentifier);
            // Subjects are looked up per subscription, so the same identifier under another
            // subscription does not count.
            var subject = await _bioSubjectsRepository.GetByIdentifierAsync(sub.Id, session.SubjectIdentifier);
            // With an existing subject and no override, an ApiException is thrown; with override
            // true, preparation continues and the old subject is deleted later in
            // processEnrollmentAsync.
            if (subject != null && !request.DangerousOverrideIfAlreadyEnrolled)
            {
                throw new ApiException(ErrorCodesV2.BiometricsSubjectAlreadyEnrolled, $"A subject already exists with identifier '{session.SubjectIdentifier}'");
            }
            session.OverrideIfAlreadyEnrolled = request.DangerousOverrideIfAlreadyEnrolled;

            // Prepare face identity verification
            await _bioIdentityVerificationService.PrepareSessionAsync(session, new FaceIdentityVerificationRequestDto
            {
                VerifyFaceIdentityExternally = request.VerifyFaceIdentityExternally
            });
        }

        /// <summary>
        /// Core pipeline. Each failed check records a failure and returns early, leaving the
        /// session not succeeded, while exceptions propagate to callers that persist them. Local
        /// checks run before external verification and duplicate identification, and the existing
        /// subject is deleted before the new one is created.
        /// </summary>
        private async Task processEnrollmentAsync(BioEnrollmentSession enrollment, LoadedFaceReference face = null, LoadedIdentificationDocumentReference document = null)
        {
            // A session already failed, for example by the FortFace quality check, is not
            // re-evaluated.
            if (enrollment.Failed)
            {
                return;
            }

            // Filled from the FortFace session or from the REST quality check; otherwise it stays
            // null when the subject is created.
            int? faceSelfMatchLevel = null;

            // The REST path passes the face directly, while interactive sessions load the last
            // captured face here.
            face ??= await _bioLivenessService.LoadLastCapturedFaceFromSessionAsync(enrollment);
            var sub = await _subscriptionCache.GetAsync(enrollment.SubscriptionId);

            // A missing face or missing image fails the session; the ??= keeps any more specific
            // failure already recorded.
            if (face?.Image == null)
            {
                _bioSessionsRepository.SetSessionFailed(enrollment);
                enrollment.Failure ??= BioEnrollmentFailures.FaceNotCaptured;
                return;
            }

            // FortFace faces were already quality checked in ProcessFortFaceCaptureAsync, so that
            // level is reused.
            if (face?.OriginFortFaceSession != null)
            {
                faceSelfMatchLevel = face.OriginFortFaceSession.FaceSelfMatchLevel;
            }

            // Get document (if not provided)
            document ??= await _bioIdcpService.LoadCapturedDocumentFromSessionAsync(enrollment);

            // Verify if document was provided
            if (enrollment.IdentificationDocumentProvider != null)
            {
                // A document is mandatory whenever a document provider is configured.
                if (document == null)
                {
                    _bioSessionsRepository.SetSessionFailed(enrollment);
                    enrollment.Failure ??= BioEnrollmentFailures.IdentificationDocumentNotCaptured;
                    return;
                }
                // The document-to-face match outcome is read from the session flag set during
                // capture, not computed here.
                if (enrollment.DocumentFaceMatchFailed)
                {
                    _bioSessionsRepository.SetSessionFailed(enrollment);
                    enrollment.Failure ??= BioEnrollmentFailures.DocumentFaceMatchFailed;
                    return;
                }
            }

            // Perform 2d liveness check
            if (enrollment.InteractionMethod == BioSessionInteractionMethods.Rest && face.OriginFaceTecSession == null && face.OriginFortFaceSession == null)
            {
                // Only REST faces that did not come from a FaceTec or FortFace session get the 2D
                // quality check, because session-origin faces had their own checks.
                var imgCheckResult = await _faceTecService.CheckImageQualityAsync(face.Image, sub.Enrollment2dValidationFaceTecMinMatchLevel ?? _bioConfig.Value.Enrollment2dValidationFaceTecMinMatchLevel);
                // A rejected image ends the session by setting DateEnded and Failure directly.
                if (!imgCheckResult.Success)
                {
                    enrollment.DateEnded = _timeProvider.Now;
                    enrollment.Failure = BioEnrollmentFailures.ImageQualityCheckFailed;
                    return;
                }
                // Kept so the level is stored with the new subject.
                faceSelfMatchLevel = imgCheckResult.SelfMatchLevel;
            }
            // The FaceTec provider adds a passive 2D liveness check. On the REST path this
            // provider is set only when CheckLiveness2d was requested, and a false result marks
            // the session as a spoof.
            if (enrollment.FaceLivenessProvider == FaceLivenessProviders.FaceTec)
            {
                var passive = await _faceTecService.CheckLiveness2dAsync(face.Image);
                if (!passive)
                {
                    enrollment.DateEnded = _timeProvider.Now;
                    enrollment.Failure = BioEnrollmentFailures.IsSpoof;
                    return;
                }
            }

            /*
             * Perform face identity verification
             */
            if (enrollment.FaceIdentityVerificationProvider != null)
            {
                // Reads FaceIdentityVerificationResult through .Value after verification; any
                // result other than Match fails the session with IdentityVerificationFailed.
                await _bioIdentityVerificationService.ProcessFaceIdentityVerificationAsync(enrollment, face);
                if (enrollment.FaceIdentityVerificationResult.Value != FaceIdentityVerificationResults.Match)
                {
                    enrollment.Failure = BioEnrollmentFailures.IdentityVerificationFailed;
                    _bioSessionsRepository.SetSessionFailed(enrollment);
                    return;
                }
            }
            // Check whether this subject identifier already exists
            var existingSubject = await _bioSubjectsRepository.GetByIdentifierAsync(enrollment.SubscriptionId, enrollment.SubjectIdentifier);
            // The lookup is repeated because time passes after PrepareSessionAsync. Without the
            // override flag an InvalidOperationException is thrown instead of a recorded failure;
            // with it the old subject is deleted without saving, so the deletion lands with the
            // rest of the enrollment.
            if (existingSubject != null)
            {
                if (enrollment?.OverrideIfAlreadyEnrolled != true)
                {
                    throw new InvalidOperationException();
                }
                
                // First, we need to delete the existing one
                await _bioSubjectsService.DeleteSubjectAsync(existingSubject, saveChanges: false);
            }

            // Identify duplicates (if enabled)
            var identificationsEnabled = _bioIdentificationService.AreIdentificationsEnabledForSubscription(sub);
            // A null subscription setting falls back to configuration. For example, a null
            // setting, a configured default of true and identifications enabled mean duplicates
            // are searched.
            var identifyDuplicates = sub.EnrollmentIdentifyDuplicates
                                                ?? _bioConfig.Value.Identification.DefaultEnrollmentIdentifyDuplicates;
            if (identificationsEnabled && identifyDuplicates)
            {
                // Any matching subject, even one, rejects the enrollment as AlreadyEnrolled.
                var matchingSubjects = await _bioIdentificationService.IdentifySubjectsAsync(enrollment, face);
                if (matchingSubjects.Count > 0)
                {
                    enrollment.DateEnded = _timeProvider.Now;
                    enrollment.Failure = BioEnrollmentFailures.AlreadyEnrolled;
                    return;
                }
            }

            if (_bioConfig.Value.StoreResultDataForEnrollmentSessions)
            {
                // Store as sessions result blob in case enrollment is not saved
                await _bioSessionsRepository.StoreSessionResultBlobAsync(enrollment, face, document);
            }

            
            // Perform an enrollment
            var abisRecords = identificationsEnabled ? await _bioIdentificationService.EnrollAsync(enrollment, face) : null;
            // Identification records exist only when identifications are enabled, and they are
            // created before the subject, so they are linked to its id below.
            var (subject, faceImage) = await _bioSubjectsService.CreateBioSubjectAsync(enrollment, face, document, faceSelfMatchLevel);
            
            var subjectId = subject.Id;
            // Links each identification record to the subject that was just created.
            abisRecords?.ForEach(r => r.BioSubjectId = subjectId);
            // Success is marked last, only after every check above has passed.
            _bioSessionsRepository.SetSessionSucceeded(enrollment);
        }

        /// <summary>
        /// Synchronous REST 2D enrollment with a supplied image. It builds the session in memory,
        /// checks transaction limits, prepares it, adds it and then processes it.
        /// </summary>
        public async Task<BioEnrollmentSession> EnrollSubject2dAsync(BioEnrollmentRequest request, bool saveChanges = true)
        {
            // Throws when the request has no normal subscription, so the .Value below is reached
            // only with one set.
            _requestContext.EnsureNormalSubscriptionSpecified();
            var subscriptionId = _requestContext.RequestSubscription.Value.NormalSubscriptionId;

            // A REST session has no document provider and no document match. It uses the FaceTec
            // liveness provider only when CheckLiveness2d is set, and takes its id from the comb
            // provider.
            var enrollment = new BioEnrollmentSession
            {
                Id = _combProvider.Create(),
                InteractionMethod = BioSessionInteractionMethods.Rest,
                PlatformPreference = BioSessionPlatformPreferences.Desktop,
                DateCreated = _timeProvider.Now,
                DateStarted = _timeProvider.Now,
                SubjectIdentifier = request.SubjectIdentifier,
                FaceLivenessProvider = request.CheckLiveness2d ? FaceLivenessProviders.FaceTec : null,
                IdentificationDocumentProvider = null,
                MatchFaceToDocument = null,
                SubscriptionId = subscriptionId,
                AgentId = _requestContext.Agent.Id,
            };
            // The limits are checked before anything is added, so a refused request leaves no
            // session behind.
            await _bioSessionTransactionService.EnsureSessionTransactionLimitsNotReachedAsync(enrollment);
            await PrepareSessionAsync(enrollment, new BioEnrollmentSessionRequestDto
            {
                DangerousOverrideIfAlreadyEnrolled = request.DangerousOverrideIfAlreadyEnrolled,
                VerifyFaceIdentityExternally = request.VerifyFaceIdentityExternally,
            });
            // The session is added before processing, so an exception below is persisted against a
            // tracked session.
            await _bioSessionsRepository.AddSessionAsync(enrollment);

            try
            {
                // The face is wrapped without origin sessions, which makes processEnrollmentAsync
                // run its REST quality check on it.
                await processEnrollmentAsync(enrollment, new LoadedFaceReference { Image = request.FaceImage });
            }
            catch (Exception ex)
            {
                await _bioSessionsRepository.TryPersistServerErrorAsync(enrollment, ex);
                throw;
            }

            if (!enrollment.Success)
            {
                // An unsuccessful enrollment keeps the submitted image as a FaceImage data blob,
                // which is the blob type GetSessionSensitiveDataSummaryAsync falls back to for
                // REST sessions.
                await _bioSessionsRepository.StoreDataBlobV1Async(enrollment, BioSessionDataBlobTypes.FaceImage, request.FaceImage.Content, request.FaceImage.ContentType);
            }
            
            // With saveChanges false the caller must save; the session is still returned for
            // inspection.
            if (saveChanges)
            {
                await _dbContext.SaveChangesAsync();
            }
            return enrollment;
        }

        /// <inheritdoc />
        protected override async Task<BioEnrollmentSessionModel> ToModelAsync(BioEnrollmentSession session)
        {
            // The enrolled face is looked up only for successful sessions, using the first image
            // whose origin is this session.
            BioSubjectFaceImage enrolledFace = null;
            if (session.Success)
            {
                var enrolledFaces = await _bioSubjectsRepository.GetFaceImageByOriginSessionIdAsync(session.Id);
                enrolledFace = enrolledFaces.FirstOrDefault();
            }
            // The callback fills enrollment-specific fields after the converter has mapped the
            // common ones.
            var model = await _scopedModelConverter.ToModelAsync<BioEnrollmentSessionModel>(session, (BioEnrollmentSessionModel m) =>
            {
                // Liveness and document capture parts of the model are filled by their own
                // services.
                _bioLivenessService.InitializeLivenessSessionModel<BioEnrollmentSession, BioEnrollmentSessionModel>(session, m);
                _bioIdcpService.InitializeIdentificationDocumentCaptureSessionModel<BioEnrollmentSession, BioEnrollmentSessionModel>(session, m);

                m.Failure = session.Failure;
                m.EnrolledSubjectId = session.EnrolledSubjectId;
                m.OverrideIfAlreadyEnrolled = session.OverrideIfAlreadyEnrolled;
                m.MatchFaceToDocument = session.MatchFaceToDocument;
                m.EnrolledSubjectFaceImageId = enrolledFace?.Id;
                m.EnrolledSubjectFaceImageBlobVersion = enrolledFace?.BlobVersion;
                m.FaceIdentityVerificationProvider = session.FaceIdentityVerificationProvider;
                m.FaceIdentityVerificationResult = session.FaceIdentityVerificationResult;
            });
            return model;
        }

        /// <summary>
        /// REST sessions expose the enrolled subject's face when possible, else the stored session
        /// face blob. Interactive sessions expose the face and document captured during the
        /// session.
        /// </summary>
        protected override async Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(
            BioEnrollmentSession session)
        {
            if (session.InteractionMethod == BioSessionInteractionMethods.Rest)
            {
                if (session.Success)
                {
                    // Load subject face
                    var subjectFaceImages = await _bioSubjectsRepository.GetFaceImageByOriginSessionIdAsync(session.Id);
                    var subjectFaceImage = subjectFaceImages.FirstOrDefault();
                    // Only subject face images with BlobVersion at least 1 can be turned into a
                    // URL here; otherwise the code falls through to the session blobs.
                    if (subjectFaceImage != null && subjectFaceImage.BlobVersion >= 1)
                    {
                        return new BioSessionSensitiveDataModel
                        {
                            Face = new BioSensitiveFaceDataModel
                            {
                                ImageUrl = _bioSensitiveDataService.GetUrlFromBioSubjectFaceImage(subjectFaceImage),
                            },
                        };
                    }
                }

                // Data blobs are loaded on demand before DataBlobs is searched.
                await _bioSessionsRepository.LoadDatablobsAsync(session);
                // Takes the first FaceImage blob with Version at least 1; when none exists, Face
                // is null.
                var faceDataBlob = session.DataBlobs.FirstOrDefault(d => d.Type == BioSessionDataBlobTypes.FaceImage && d.Version >= 1);
                return new BioSessionSensitiveDataModel
                {
                    Face = faceDataBlob != null ? new BioSensitiveFaceDataModel
                    {
                        ImageUrl = _bioSensitiveDataService.GetUrlFromDataBlob(faceDataBlob),
                    } : null,
                };
            }
            else
            {
                // Face and Document each come from their own service and may be null
                // independently.
                return new BioSessionSensitiveDataModel
                {
                    Face = await _bioLivenessService.GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session),
                    Document = await _bioIdcpService.GetCapturedDocumentSensitiveDataFromSessionAsync(session),
                };
            }
        }

        /// <summary>
        /// Gets the current status of an enrollment process.
        /// </summary>
        public BioEnrollmentStatusModel GetEnrollmentStatus(BioEnrollmentSession enrollment)
        {
            // The failure is null while the session has not failed; otherwise the recorded Failure
            // is used. Failing that, LivenessNotProven is used when the abort reason is
            // LivenessDetectionFailed, and Undefined in every other case.
            var failure = !enrollment.Failed ? (BioEnrollmentFailures?)null : (enrollment.Failure ?? (enrollment.AbortReason == BioSessionAbortReasons.LivenessDetectionFailed ? BioEnrollmentFailures.LivenessNotProven : BioEnrollmentFailures.Undefined));
            // A session still running gets only a polling URL and interval, with no response.
            if (!enrollment.IsEnded)
            {
                return new BioEnrollmentStatusModel
                {
                    EnrollmentId = enrollment.Id,
                    QueryUrl = getSessionStatusQueryUrl(enrollment),
                    QueryAfter = _bioConfig.Value.DefaultDeferrableOperationPollInterval,
                };
            }

            // Result is filled only without a failure, and it relies on EnrolledSubjectId being
            // set whenever an ended session is not failed.
            return new BioEnrollmentStatusModel
            {
                EnrollmentId = enrollment.Id,
                Completed = true,
                Response = new BioEnrollmentResponse
                {
                    EnrollmentId = enrollment.Id,
                    Failure = failure,
                    Result = failure != null ? null : new BioEnrollmentResult
                    {
                        SubjectId = enrollment.EnrolledSubjectId.Value,
                    },
                },
            };
        }

        /// <summary>
        /// Only the Enrollment session type has a status URL; any other type throws
        /// NotImplementedException.
        /// </summary>
        private string getSessionStatusQueryUrl(BioEnrollmentSession session)
        {
            return session.Type switch
            {
                BioSessionTypes.Enrollment => $"/api/bio/enrollments/{session.Id}/status",
                _ => throw new NotImplementedException(),
            };
        }

        /// <summary>
        /// Gets the current status of the enrollment session.
        /// </summary>
        public async Task<BioEnrollmentSessionStatusModel> GetEnrollmentSessionStatusAsync(BioEnrollmentSession session)
        {
            var livenessStatus = await _bioLivenessService.GetFaceLivenessSessionStatusInfoAsync(session);

            // Document providers other than FaceTec are not supported here and throw
            // NotImplementedException.
            if (session.IdentificationDocumentProvider != null && session.IdentificationDocumentProvider != IdentificationDocumentProviders.FaceTec)
            {
                throw new NotImplementedException();
            }
            // IdCaptureStatus is queried only for FaceTec document capture and is otherwise null.
            return new BioEnrollmentSessionStatusModel
            {
                SessionId = session.Id,
                LivenessStatus = livenessStatus,
                Success = session.SuccessIfEnded,
                IdCaptureStatus = session.IdentificationDocumentProvider == IdentificationDocumentProviders.FaceTec
                        ? await _faceTecService.GetFaceTecIdScanSessionStatusAsync(session)
                        : null,
                SubjectIdentifier = session.SubjectIdentifier,
                SubjectId = session.EnrolledSubjectId,
                ResultDataAvailable = session.HasResultBlob,
                Failure = session.Failure,
            };
        }

        /// <inheritdoc/>
        protected override Task PrepareFaceTecLiveness3dRequestAsync(BioEnrollmentSession session, FaceTecSessionRequestProcessor context)
        {
            // Preparing the 3D liveness request is delegated entirely to the liveness service.
            return _bioLivenessService.PrepareFaceTecLiveness3dRequestAsync(session, context);
        }

        /// <inheritdoc/>
        protected override Task PrepareFaceTecIdScanRequestAsync(BioEnrollmentSession session, FaceTecSessionRequestProcessor context)
        {
            // The ID scan request is prepared by the liveness service as well, not by the document
            // capture service.
            return _bioLivenessService.PrepareFaceTecIdScanRequestAsync(session, context);
        }

        /// <inheritdoc/>
        protected override Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync(BioEnrollmentSession session) => _bioLivenessService.GetNextLiveness3dSdkActionAsync(session);

        /// <inheritdoc/>
        protected override Task<FaceTecV10SdkActions> GetNextIdScanSdkActionAsync(BioEnrollmentSession session) => _bioLivenessService.GetNextIdScanSdkActionAsync(session);

        /// <summary>Enrollments have no result report.</summary>
        protected override Task GenerateResultReportAsync(BioEnrollmentSession session, Stream outStream, bool forceRegeneration)
        {
            // Any call throws, because enrollment sessions produce no result report.
            throw new NotSupportedException();
        }
    }
}
