/*
 * Serves the HTTP API for biometric sessions of six kinds: liveness, enrollment,
 * identification-document capture, authentication, identification and video identification. Each
 * kind follows the same cycle: a start POST creates the session through BioService and returns a
 * start response; a status GET loads the typed session by id, checks a permission against it and
 * maps it through that kind's service; a completion POST takes a ticket and returns the same
 * status model. The remaining actions read result data, a PDF report, dashboard and debug models,
 * and sensitive-data URLs for FaceTec attempts and FortFace sessions, plus a paginated list and
 * demo settings. The controller keeps no mutable state, but RequestContext is shared for the
 * request, and GetResultReport rewrites its subscription.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec.Debug;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.ClientAppApi.Bio;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Filters;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using BioSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionModel;
using BioSessionSummary = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioSessionSummary;

namespace Melsano.TelreTo.Site.Controllers
{
    /// <summary>
    /// The class-level RequireBioSessionsEnabled attribute applies to every action here. Start
    /// actions also carry RequireNormalSubscription and a RequirePermission attribute. Status and
    /// lookup actions instead check a permission against the entity they load.
    /// </summary>
    [RequireBioSessionsEnabled]
    [Route("api/bio/sessions")]
    [ApiController]
    public class BioSessionsController : ControllerBase
    {
        /// <summary>
        /// Only GetDemoSettings reads this configuration, for the video identification switch, its
        /// subscription default, and face identity verification provider resolution.
        /// </summary>
        private readonly IOptions<BioConfig> bioConfig;
        /// <summary>
        /// The shared entry point for every session kind: it creates, loads and completes sessions,
        /// builds start responses, returns result data and resolves providers.
        /// </summary>
        private readonly BioService bioService;
        private readonly BioLivenessService bioLivenessService;
        private readonly BioAuthenticationService bioAuthenticationService;
        private readonly BioIdentificationService bioIdentificationService;
        private readonly BioEnrollmentService bioEnrollmentService;
        private readonly BioVideoIdentificationService bioVideoIdentificationService;
        private readonly BioIdentificationDocumentCaptureService bioIdentificationDocumentCaptureService;
        private readonly BioIdentityVerificationService bioIdentityVerificationService;
        private readonly BioSessionsRepository bioSessionsRepository;
        private readonly BioSensitiveDataService bioSensitiveDataService;
        /// <summary>
        /// Supplies the caller's subscription to List and GetDemoSettings. GetResultReport
        /// overrides that subscription for the rest of the request.
        /// </summary>
        private readonly RequestContext requestContext;
        private readonly FaceTecRepository faceTecRepository;
        private readonly FortFaceRepository fortFaceRepository;
        private readonly ModelConverter modelConverter;
        /// <summary>
        /// Used only to resolve the specialized per-type session service through
        /// GetSpecializedBioSessionService, keyed by the stored session's Type.
        /// </summary>
        private readonly IServiceProvider serviceProvider;
        /// <summary>
        /// Performs resource-based checks, so each action must load its entity before it can call
        /// RequirePermissionAsync.
        /// </summary>
        private readonly IAuthorizationService authorizationService;

        /// <summary>
        /// Every dependency arrives through dependency injection and is stored without checks. The
        /// ModelConverter parameter mc is kept in modelConverter.
        /// </summary>
        public BioSessionsController(
            IOptions<BioConfig> bioConfig,
            BioService bioService,
            BioLivenessService bioLivenessService,
            BioAuthenticationService bioAuthenticationService,
            BioIdentificationService bioIdentificationService,
            BioEnrollmentService bioEnrollmentService,
            BioVideoIdentificationService bioVideoIdentificationService,
            BioIdentificationDocumentCaptureService bioIdentificationDocumentCaptureService,
            BioIdentityVerificationService bioIdentityVerificationService,
            BioSessionsRepository bioSessionsRepository,
            BioSensitiveDataService bioSensitiveDataService,
            RequestContext requestContext,
            FaceTecRepository faceTecRepository,
            FortFaceRepository fortFaceRepository,
            ModelConverter mc,
            IServiceProvider serviceProvider,
            IAuthorizationService authorizationService
        )
        {
            this.bioConfig = bioConfig;
            this.bioService = bioService;
            this.bioLivenessService = bioLivenessService;
            this.bioAuthenticationService = bioAuthenticationService;
            this.bioIdentificationService = bioIdentificationService;
            this.bioEnrollmentService = bioEnrollmentService;
            this.bioVideoIdentificationService = bioVideoIdentificationService;
            this.bioIdentificationDocumentCaptureService = bioIdentificationDocumentCaptureService;
            this.bioIdentityVerificationService = bioIdentityVerificationService;
            this.bioSessionsRepository = bioSessionsRepository;
            this.bioSensitiveDataService = bioSensitiveDataService;
            this.requestContext = requestContext;
            this.faceTecRepository = faceTecRepository;
            this.fortFaceRepository = fortFaceRepository;
            this.modelConverter = mc;
            this.serviceProvider = serviceProvider;
            this.authorizationService = authorizationService;
        }

        /// <summary>
        /// The face capture provider is chosen in order. An explicit FaceCaptureProvider is used as
        /// given. Otherwise it is derived from FaceLivenessProvider. If both are null, null is
        /// passed to CreateSessionAsync. For example, FaceCaptureProvider null with
        /// FaceLivenessProvider FaceTecLiveness2d ends in the exception below before any session is
        /// created.
        /// </summary>
        [RequireNormalSubscription]
        [RequirePermission(Permissions.BioLivenessSessionsRead)]
        [HttpPost("liveness")]
        [DocumentedApi]
        public async Task<StartBioSessionResponse> StartLivenessSession(
            StartLivenessSessionRequest request
        )
        {
            var providerAux = request.FaceCaptureProvider;
            if (providerAux == null)
            {
                // This rejection runs only when FaceCaptureProvider is null. A request that names
                // a capture provider and also FaceTecLiveness2d passes through and uses the
                // explicit capture provider.
                if (request.FaceLivenessProvider == FaceLivenessProviders.FaceTecLiveness2d)
                {
                    throw new ApiException(
                        ErrorCodesV2.FaceTecLiveness2dShouldNotStartSession,
                        errorMessage: "In order to use FaceTecLiveness2d provider, call subject authentication/enrollment 2D routes."
                    );
                }
                // The null-conditional call keeps providerAux null when FaceLivenessProvider is
                // also absent, instead of throwing.
                providerAux = request.FaceLivenessProvider?.GetFaceCaptureProvider();
            }
            // The document provider is FrostIdns only when document capture is requested;
            // otherwise null is passed, together with matchFaceToDocument false.
            var session = await this.bioService.CreateSessionAsync<BioLivenessSession>(
                request,
                request.SubjectIdentifier,
                providerAux,
                identificationDocumentProvider: request.CaptureIdentificationDocument
                    ? IdentificationDocumentProviders.FrostIdns
                    : null,
                matchFaceToDocument: request.CaptureIdentificationDocument
            );

            // The start response is generated from the created session, so every start action
            // shares one response shape regardless of kind.
            return await this.bioService.GenerateStartResponseAsync(session);
        }

        /// <summary>
        /// Polling endpoint for liveness sessions. The permission is checked against the loaded
        /// session, so loading must come before authorization.
        /// </summary>
        [HttpGet("liveness/{sessionId}/status")]
        public async Task<LivenessSessionStatusModel> GetLivenessStatus(Guid sessionId)
        {
            var session = await this.bioService.GetRequiredBioSessionAsync<BioLivenessSession>(
                sessionId
            );
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                session,
                Permissions.BioLivenessSessionsRead
            );
            return await this.bioLivenessService.GetLivenessSessionStatusAsync(session);
        }

        /// <summary>
        /// Finishes the session identified by the ticket, then reports its status with the same
        /// model the polling endpoint returns. No session id is taken here; the ticket alone
        /// selects the session.
        /// </summary>
        [HttpPost("liveness/completion")]
        [DocumentedApi]
        public async Task<LivenessSessionStatusModel> CompleteLiveness(
            CompleteBioSessionRequest request
        )
        {
            var session = await this.bioService.CompleteBioSessionAsync<BioLivenessSession>(
                request.Ticket
            );
            return await this.bioLivenessService.GetLivenessSessionStatusAsync(session);
        }

        /// <summary>
        /// Enrollment creation is fully delegated to CreateBioEnrollmentSessionAsync, which
        /// receives the whole request. The gate is the same BioLivenessSessionsRead permission used
        /// by the other start actions.
        /// </summary>
        [RequireNormalSubscription]
        [RequirePermission(Permissions.BioLivenessSessionsRead)]
        [HttpPost("enrollment")]
        [DocumentedApi]
        public async Task<StartBioSessionResponse> StartEnrollmentSession(
            StartBioEnrollmentSessionRequest request
        )
        {
            var session = await this.bioService.CreateBioEnrollmentSessionAsync(request);
            return await this.bioService.GenerateStartResponseAsync(session);
        }

        /// <summary>
        /// Same load, authorize and map sequence as the liveness status action, with the enrollment
        /// service building the model.
        /// </summary>
        [HttpGet("enrollment/{sessionId}/status")]
        public async Task<BioEnrollmentSessionStatusModel> GetEnrollmentStatus(
            Guid sessionId
        )
        {
            var session = await this.bioService.GetRequiredBioSessionAsync<BioEnrollmentSession>(
                sessionId
            );
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                session,
                Permissions.BioLivenessSessionsRead
            );
            return await this.bioEnrollmentService.GetEnrollmentSessionStatusAsync(session);
        }

        /// <summary>
        /// Completes the enrollment session by ticket and maps the result with the same call as
        /// GetEnrollmentStatus.
        /// </summary>
        [HttpPost("enrollment/completion")]
        [DocumentedApi]
        public async Task<BioEnrollmentSessionStatusModel> CompleteEnrollment(
            CompleteBioSessionRequest request
        )
        {
            var session = await this.bioService.CompleteBioSessionAsync<BioEnrollmentSession>(
                request.Ticket
            );
            return await this.bioEnrollmentService.GetEnrollmentSessionStatusAsync(session);
        }

        /// <summary>
        /// The document provider is always FrostIdns here, and no face capture provider is passed.
        /// CreateSessionAsync therefore receives its own defaults for the face-related parameters.
        /// </summary>
        [RequireNormalSubscription]
        [RequirePermission(Permissions.BioLivenessSessionsRead)]
        [HttpPost("id-capture")]
        [DocumentedApi]
        public async Task<StartBioSessionResponse> StartDocumentCaptureSession(
            StartIdentificationDocumentCaptureSessionRequest request
        )
        {
            var session =
                await this.bioService.CreateSessionAsync<BioIdentificationDocumentCaptureSession>(
                    request,
                    request.SubjectIdentifier,
                    identificationDocumentProvider: IdentificationDocumentProviders.FrostIdns
                );

            return await this.bioService.GenerateStartResponseAsync(session);
        }

        /// <summary>
        /// The generic type argument makes the loader return a document capture session, which the
        /// document capture service then turns into a status model.
        /// </summary>
        [HttpGet("id-capture/{sessionId}/status")]
        public async Task<IdentificationDocumentCaptureSessionStatusModel>
            GetDocumentCaptureStatus(Guid sessionId)
        {
            var session = await this.bioService.GetRequiredBioSessionAsync<
                BioIdentificationDocumentCaptureSession
            >(sessionId);
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                session,
                Permissions.BioLivenessSessionsRead
            );
            return await this.bioIdentificationDocumentCaptureService.GetIdentificationDocumentCaptureSessionStatusAsync(
                session
            );
        }

        /// <summary>
        /// Completion by ticket, followed by the same status mapping as GetDocumentCaptureStatus.
        /// </summary>
        [HttpPost("id-capture/completion")]
        [DocumentedApi]
        public async Task<IdentificationDocumentCaptureSessionStatusModel>
            CompleteDocumentCapture(CompleteBioSessionRequest request)
        {
            var session = await this.bioService.CompleteBioSessionAsync<
                BioIdentificationDocumentCaptureSession
            >(request.Ticket);

            return await this.bioIdentificationDocumentCaptureService.GetIdentificationDocumentCaptureSessionStatusAsync(
                session
            );
        }

        /// <summary>
        /// Authentication session creation is delegated to a dedicated BioService method, which
        /// receives the whole request.
        /// </summary>
        [RequireNormalSubscription]
        [RequirePermission(Permissions.BioLivenessSessionsRead)]
        [HttpPost("authentication")]
        [DocumentedApi]
        public async Task<StartBioSessionResponse> StartAuthenticationSession(
            StartBioAuthenticationSessionRequest request
        )
        {
            var session = await this.bioService.CreateAuthenticationSessionAsync(request);
            return await this.bioService.GenerateStartResponseAsync(session);
        }

        /// <summary>
        /// Unlike the other status actions, this one may change the session before it is reported.
        /// </summary>
        [HttpGet("authentication/{sessionId}/status")]
        public async Task<BioAuthenticationSessionStatusModel> GetAuthenticationStatus(
            Guid sessionId
        )
        {
            var session = await this.bioService.GetRequiredBioSessionAsync<BioAuthenticationSession>(
                sessionId
            );
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                session,
                Permissions.BioLivenessSessionsRead
            );
            // A session waiting for its manual validation follows the verdict first.
            await this.bioAuthenticationService.FollowManualValidationAsync(session);
            // The status is built after the manual-validation follow-up, so it reflects any update
            // that step made to the session.
            return this.bioAuthenticationService.GetAuthenticationSessionStatus(session);
        }

        /// <summary>
        /// Completion does not call FollowManualValidationAsync. Its status comes straight from the
        /// session returned by CompleteBioSessionAsync.
        /// </summary>
        [HttpPost("authentication/completion")]
        [DocumentedApi]
        public async Task<BioAuthenticationSessionStatusModel> CompleteAuthentication(
            CompleteBioSessionRequest request
        )
        {
            var session = await this.bioService.CompleteBioSessionAsync<BioAuthenticationSession>(
                request.Ticket
            );
            return this.bioAuthenticationService.GetAuthenticationSessionStatus(session);
        }

        /// <summary>
        /// Identification session creation is delegated whole to CreateIdentificationSessionAsync.
        /// </summary>
        [RequireNormalSubscription]
        [RequirePermission(Permissions.BioLivenessSessionsRead)]
        [HttpPost("identification")]
        [DocumentedApi]
        public async Task<StartBioSessionResponse> StartIdentificationSession(
            StartBioIdentificationSessionRequest request
        )
        {
            var session = await this.bioService.CreateIdentificationSessionAsync(request);
            return await this.bioService.GenerateStartResponseAsync(session);
        }

        /// <summary>
        /// The status model is built synchronously by the identification service once the
        /// permission check has passed.
        /// </summary>
        [HttpGet("identification/{sessionId}/status")]
        public async Task<BioIdentificationSessionStatusModel> GetIdentificationStatus(
            Guid sessionId
        )
        {
            var session = await this.bioService.GetRequiredBioSessionAsync<BioIdentificationSession>(
                sessionId
            );
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                session,
                Permissions.BioLivenessSessionsRead
            );
            return this.bioIdentificationService.GetIdentificationSessionStatus(session);
        }

        /// <summary>
        /// Completes the identification session by ticket and reports its status in the same model.
        /// </summary>
        [HttpPost("identification/completion")]
        [DocumentedApi]
        public async Task<BioIdentificationSessionStatusModel> CompleteIdentification(
            CompleteBioSessionRequest request
        )
        {
            var session = await this.bioService.CompleteBioSessionAsync<BioIdentificationSession>(
                request.Ticket
            );
            return this.bioIdentificationService.GetIdentificationSessionStatus(session);
        }

        /// <summary>
        /// Video identification is gated by its own BioVideoIdentificationSessionsRead permission
        /// rather than the liveness one, and the action has no DocumentedApi attribute.
        /// </summary>
        [RequireNormalSubscription]
        [RequirePermission(Permissions.BioVideoIdentificationSessionsRead)]
        [HttpPost("video-identification")]
        public async Task<StartBioSessionResponse> StartVideoIdentificationSession(
            StartVideoIdentificationSessionRequest request
        )
        {
            var session = await this.bioService.CreateVideoIdentificationSessionAsync(request);
            return await this.bioService.GenerateStartResponseAsync(session);
        }

        /// <summary>
        /// Authorizes with the same video-specific permission as the start action, not the liveness
        /// permission used elsewhere.
        /// </summary>
        [HttpGet("video-identification/{sessionId}/status")]
        public async Task<VideoIdentificationSessionStatusModel> GetVideoIdentificationStatus(
            Guid sessionId
        )
        {
            var session = await this.bioService.GetRequiredBioSessionAsync<VideoIdentificationSession>(sessionId);
            await this.authorizationService.RequirePermissionAsync(
                this.User, 
                session,
                Permissions.BioVideoIdentificationSessionsRead
            );
            return await this.bioVideoIdentificationService.GetVideoIdentificationSessionStatusAsync(session);
        }

        /// <summary>
        /// Completes the video identification session by ticket and returns the status model from
        /// the video identification service.
        /// </summary>
        [HttpPost("video-identification/completion")]
        public async Task<VideoIdentificationSessionStatusModel> CompleteVideoIdentification(
            CompleteBioSessionRequest request
        )
        {
            var session = await this.bioService.CompleteBioSessionAsync<VideoIdentificationSession>(
                request.Ticket
            );
            return await this.bioVideoIdentificationService.GetVideoIdentificationSessionStatusAsync(session);
        }

        /// <summary>
        /// Loads the session without a type argument, so this action serves every session kind.
        /// Each side of the result is copied field by field into the API model. A null DocumentData
        /// or FaceData in storage gives a null member in the response.
        /// </summary>
        [HttpGet("{sessionId}/result-data")]
        [DocumentedApi]
        public async Task<BioSessionResultDataModel> GetResultData(Guid sessionId)
        {
            var session = await this.bioService.GetRequiredBioSessionAsync(sessionId);
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                session,
                Permissions.BioLivenessSessionsRead
            );
            var storageData = await this.bioService.GetBioSessionResultDataAsync(session);
            return new BioSessionResultDataModel
            {
                DocumentData =
                    storageData.DocumentData != null
                        ? new Melsano.TelreTo.Api.Bio.IdentificationDocuments.IdentificationDocumentData
                        {
                            BackImage = storageData.DocumentData.BackImage,
                            FaceCropImage = storageData.DocumentData.FaceCropImage,
                            FrontImage = storageData.DocumentData.FrontImage,
                            Fields = storageData.DocumentData.Fields,
                            File = storageData.DocumentData.File,
                        }
                        : null,
                FaceData =
                    storageData.FaceData != null
                        ? new BioSessionResultFaceData
                        {
                            FaceImage = storageData.FaceData.FaceImage,
                        }
                        : null,
            };
        }

        /// <summary>
        /// Builds a PDF report through the service specialized for the session's Type. With
        /// forceRegeneration false, the specialized service receives false and decides itself
        /// whether to build the report again.
        /// </summary>
        [HttpGet("{sessionId}/result-report")]
        public async Task<IActionResult> GetResultReport(
            Guid sessionId,
            [FromQuery] bool forceRegeneration = false
        )
        {
            var session = await this.bioService.GetRequiredBioSessionAsync(sessionId);
            // The null-forgiving operator assumes a service exists for every stored Type. The
            // argument true is passed here and in GetSession, while the sensitive-data summary
            // passes false.
            var specializedService = this.serviceProvider.GetSpecializedBioSessionService(
                session.Type,
                true
            )!;

            await this.authorizationService.RequirePermissionAsync(
                this.User,
                session,
                Permissions.BioLivenessSessionsRead
            );
            // Runs after authorization, so the report is generated under the session's own
            // subscription rather than the caller's for the rest of this request.
            this.requestContext.OverrideRequestSubscription(session.SubscriptionId);

            // The whole report is buffered in memory. Seeking back to 0 is required because the
            // result streams from the current position, so without it the response body would be
            // empty.
            var buffer = new MemoryStream();
            await specializedService.GenerateResultReportAsync(session, buffer, forceRegeneration);
            buffer.Seek(0, SeekOrigin.Begin);

            // The file result takes the stream, which is not disposed here. The download name is
            // the session Guid followed by .pdf.
            return File(buffer, "application/pdf", $"{sessionId}{".pdf"}");
        }

        /// <summary>
        /// Reads the session straight from the repository and checks the dashboard permission, not
        /// the read permission. The specialized service for its Type builds the returned model.
        /// </summary>
        [HttpGet("{sessionId}")]
        [DocumentedApi]
        public async Task<BioSessionModel> GetSession(Guid sessionId)
        {
            var bioSession = await this.bioSessionsRepository.GetByIdAsync(sessionId);
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                bioSession,
                Permissions.BioLivenessSessionsDashboard
            );
            var specializedService = this.serviceProvider.GetSpecializedBioSessionService(
                bioSession.Type,
                true
            )!;
            return await specializedService.ToModelAsync(bioSession);
        }

        /// <summary>
        /// The type test runs after authorization, so a caller with access to a session of another
        /// kind receives the video-identification-not-found error rather than a model.
        /// </summary>
        [HttpGet("{sessionId}/video-identification-details")]
        public async Task<BioVideoIdentificationSessionClientAppModel> GetVideoIdentificationDetails(
            Guid sessionId
        )
        {
            var bioSession = await this.bioSessionsRepository.GetByIdAsync(sessionId);
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                bioSession,
                Permissions.BioLivenessSessionsDashboard
            );
            if (bioSession is not VideoIdentificationSession videoIdentificationSession)
            {
                throw new ApiException(
                    ErrorCodesV2.BioVideoIdentificationSessionNotFound,
                    errorMessage: $"Video identification session not found: {sessionId}"
                );
            }
            return await this.bioVideoIdentificationService.ToClientAppModelAsync(
                videoIdentificationSession
            );
        }

        /// <summary>
        /// Access comes only from the SystemAdmin dashboard permission on the attribute; no check
        /// is made against the loaded session. Every FaceTec attempt of the session is flattened
        /// into one list, keeping the type of its FaceTec session.
        /// </summary>
        [HttpGet("{sessionId}/facetec-debug")]
        [RequirePermission(Permissions.SystemAdmin, isDashboardPermission: true)]
        public async Task<BioSessionFaceTecDebugData> GetSessionFtDebugData(
            Guid sessionId
        )
        {
            var session = await this.bioSessionsRepository.GetByIdAsync(sessionId);

            var attempts = new List<FaceTecAttemptDebugData>();

            // This call must run before the loops so that FaceTecSessions and their Attempts are
            // populated on the session entity.
            await this.faceTecRepository.LoadAllAttemptsAsync(session);
            foreach (var ftSession in session.FaceTecSessions)
            {
                foreach (var att in ftSession.Attempts)
                {
                    // Attempts whose JsonStorageBlobVersion is 0 get null Data without a blob
                    // read. The others are fetched one by one, each awaited in turn inside the
                    // loop.
                    attempts.Add(
                        new()
                        {
                            AttemptId = att.Id,
                            SessionType = ftSession.Type,
                            Data = att.JsonStorageBlobVersion == 0
                                ? null
                                : await this.faceTecRepository.GetAttemptBlobAsync<object>(att),
                        }
                    );
                }
            }

            return new()
            {
                Attempts = attempts,
            };
        }

        /// <summary>
        /// Mirrors the FaceTec debug action for FortFace sessions and is gated only by the
        /// SystemAdmin dashboard permission.
        /// </summary>
        [HttpGet("{sessionId}/fortface-debug")]
        [RequirePermission(Permissions.SystemAdmin, isDashboardPermission: true)]
        public async Task<BioSessionFortFaceDebugData> GetSessionFfDebugData(
            Guid sessionId
        )
        {
            var session = await this.bioSessionsRepository.GetByIdAsync(sessionId);

            var sessions = new List<FortFaceSessionDebugData>();

            // Populates session.FortFaceSessions so that the loop below has data to iterate.
            await this.fortFaceRepository.LoadAllSessionsAsync(session);
            foreach (var ffSession in session.FortFaceSessions)
            {
                // The model converter fills the mapped fields first. StorageData is then set
                // separately: null for blob version 0, otherwise read from the repository as an
                // untyped object.
                var data = this.modelConverter.ToModel<FortFaceSessionDebugData>(ffSession);
                data.StorageData =
                    ffSession.JsonStorageBlobVersion == 0
                        ? null
                        : await this.fortFaceRepository.GetSessionDataAsync<object>(ffSession);
                sessions.Add(data);
            }

            return new()
            {
                Sessions = sessions,
            };
        }

        /// <summary>
        /// Sensitive-data endpoints require BioLivenessSessionsManage, a stronger permission than
        /// the read or dashboard permissions above.
        /// </summary>
        [HttpGet("{sessionId}/sensitive-data/summary")]
        public async Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummary(
            Guid sessionId
        )
        {
            var bioSession = await this.bioSessionsRepository.GetByIdAsync(sessionId);
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                bioSession,
                Permissions.BioLivenessSessionsManage
            );
            // Passes false to the service lookup, unlike the report and model actions, and relies
            // on the result being non-null.
            var service = this.serviceProvider.GetSpecializedBioSessionService(
                bioSession.Type,
                false
            )!;
            return await service.GetSessionSensitiveDataSummaryAsync(bioSession);
        }

        /// <summary>
        /// Returns a URL for the blob's content rather than the content itself, and only after both
        /// checks below pass.
        /// </summary>
        [HttpGet("data-blobs/{dataBlobId}/sensitive-data")]
        public async Task<BioSessionDataBlobSensitiveDataModel> GetDatablobSensitiveData(
            Guid dataBlobId
        )
        {
            // The blob is loaded together with its bio session before the permission check runs
            // against the blob.
            var dataBlob = await this.bioSessionsRepository.GetDataBlobByIdAsync(
                dataBlobId,
                includeBioSession: true
            );
            // The null check must come before authorization, because a missing entity cannot serve
            // as the resource for the check.
            if (dataBlob == null)
            {
                throw new ApiException(
                    ErrorCodesV2.BioSessionDataBlobNotFound,
                    errorMessage: $"Data blob not found: {dataBlobId}"
                );
            }
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                dataBlob,
                Permissions.BioLivenessSessionsManage
            );

            return new()
            {
                Url = this.bioSensitiveDataService.GetUrlFromDataBlob(dataBlob),
            };
        }

        /// <summary>
        /// Same lookup, not-found error and Manage-permission sequence, applied to a single FaceTec
        /// attempt; the sensitive-data service builds the model from it asynchronously.
        /// </summary>
        [HttpGet("facetec-attempts/{faceTecAttemptId}/sensitive-data")]
        public async Task<FaceTecAttemptSensitiveDataModel> GetFaceTecAttemptSensitiveData(
            Guid faceTecAttemptId
        )
        {
            var attempt = await this.faceTecRepository.GetAttemptByIdAsync(faceTecAttemptId);
            if (attempt == null)
            {
                throw new ApiException(
                    ErrorCodesV2.BioFaceTecAttemptNotFound,
                    errorMessage: $"FaceTecAttempt not found: {faceTecAttemptId}"
                );
            }
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                attempt,
                Permissions.BioLivenessSessionsManage
            );

            return await this.bioSensitiveDataService.GetSensitiveDataFromFaceTecAttemptAsync(
                attempt
            );
        }

        /// <summary>
        /// A FortFace session is looked up by its own id, not by the bio session id. The
        /// sensitive-data model is built synchronously from it.
        /// </summary>
        [HttpGet("fortface-sessions/{fortFaceSessionId}/sensitive-data")]
        public async Task<BioSessionSensitiveDataModel> GetFortFaceSensitiveData(
            Guid fortFaceSessionId
        )
        {
            var session = await this.fortFaceRepository.GetSessionByIdAsync(fortFaceSessionId);
            if (session == null)
            {
                throw new ApiException(
                    ErrorCodesV2.BioFortFaceSessionNotFound,
                    errorMessage: $"FortFace session not found: {fortFaceSessionId}"
                );
            }
            await this.authorizationService.RequirePermissionAsync(
                this.User,
                session,
                Permissions.BioLivenessSessionsManage
            );

            return this.bioSensitiveDataService.GetSensitiveDataFromFortFaceSession(session);
        }

        /// <summary>
        /// The permission is set on the attribute with isDashboardPermission false. When the
        /// request has no subscription, null is passed as the subscription id and filtering is left
        /// to ListAsync.
        /// </summary>
        [HttpGet]
        [RequirePermission(Permissions.BioLivenessSessionsDashboard, isDashboardPermission: false)]
        public async Task<PaginatedSearchResponse<BioSessionSummary>> List(
            [FromQuery] BioSessionSearchParams searchParams
        )
        {
            return await this.bioSessionsRepository.ListAsync(
                this.requestContext.RequestSubscription?.DbSubscriptionId,
                searchParams
            );
        }

        /// <summary>
        /// The leading slash makes this route absolute, so it ignores the class prefix and is
        /// served at api/bio/demo/settings.
        /// </summary>
        [HttpGet("/api/bio/demo/settings")]
        [RequireNormalSubscription]
        public async Task<SubscriptionBioDemoSettings> GetDemoSettings()
        {
            var subscription = await this.requestContext.GetSubscriptionAsync();

            var availableProviders = this.bioService.GetAvailableProviders();

            // VideoIdentificationsEnabled is true only when the configured switch is exactly true
            // and the subscription allows it. For example, with VideoIdentification enabled in
            // configuration, CanUseVideoIdentifications null and DefaultCanUseVideoIdentifications
            // false, the result is false. A null VideoIdentification section also gives false. The
            // provider and platform resolvers receive requested null, so they report the effective
            // choice without a request override.
            return new()
            {
                IdentificationsEnabled =
                    this.bioIdentificationService.AreIdentificationsEnabledForSubscription(
                        subscription
                    ),
                VideoIdentificationsEnabled =
                    this.bioConfig.Value.VideoIdentification?.Enabled == true
                    && (
                        subscription.CanUseVideoIdentifications
                        ?? this.bioConfig.Value.DefaultCanUseVideoIdentifications
                    ),
                AvailableFaceCaptureProviders = availableProviders.FaceCaptureProviders,
                EffectiveFaceCaptureProvider = this.bioService.ResolveFaceCaptureProvider(
                    subscription,
                    requested: null
                ),
                EffectiveFaceIdentityVerificationProvider =
                    BioService.ResolveFaceIdentityVerificationProvider(
                        subscription,
                        this.bioConfig.Value
                    ),
                EffectivePlatformPreference = this.bioService.ResolvePlatformPreference(
                    subscription,
                    requested: null
                ),
                DefaultVerifyFaceIdentityExternally =
                    this.bioIdentityVerificationService.IsExternalIdentityVerificationEnabledFor(
                        subscription
                    ),
            };
        }
    }
}
