/*
 * Runs the server side of remote biometric sessions for an order on the RestBio service. Each flow
 * starts a session, then completes it either by redeeming the client's ticket or by polling the
 * session status. The outcome is written onto the order together with an event and an order
 * transaction, then saved through AppDbContext. Three flows are covered: liveness for presential
 * and videoconference issuance; pre-validation (enrollment liveness, then document-to-face
 * matching, DataValid validation of a digital CNH, or reuse of an earlier document); and video
 * identification, whose video, report and images are copied into blob storage. Start methods
 * return the session URL and a state token from ApiSessionProvider. The order carries state
 * between calls: a start sets the session id that the matching completion reads, and the
 * pre-validation document steps read the liveness fields set when enrollment completes.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.RestBio;
using Melsano.AmpliaRegNg.Api.VideoConference;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Authentications;
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Api.Bio.VideoIdentifications;
using Melsano.TelreTo.Client;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using Flavours = Melsano.AmpliaRegNg.Api.Flavours;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Services
{
    /// <summary>
    /// Public methods change the Order entity they receive and persist through the injected
    /// AppDbContext, so those changes reach the database only when the order is tracked by that
    /// same context.
    /// </summary>
    public class AppRestBioService
    {
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IRestBioService restBioService;
        private readonly ApiSessionProvider apiSessionProvider;
        private readonly ITimeProvider timeProvider;
        private readonly EntitiesRepository entitiesRepository;
        /// <summary>
        /// Supplies the Agent recorded on liveness and videoconference face authentication events;
        /// pre-validation and video identification events pass null as the agent instead.
        /// </summary>
        private readonly RequestContext requestContext;
        private readonly AppDbContext dbContext;
        private readonly OrderService orderService;
        private readonly IOptions<OrderConfig> orderConfig;
        /// <summary>
        /// Used only to create a client named after this type's full name, which downloads the
        /// video identification playback from the URL returned by the service.
        /// </summary>
        private readonly IHttpClientFactory httpClientFactory;
        private readonly BlobStorage blobStorage;
        private readonly IStringLocalizer<AppRestBioService> localizer;
        private readonly IOptions<AppGeneralConfig> appConfig;

        /// <summary>
        /// Used only to enqueue the early notification after a video identification has been saved.
        /// </summary>
        private readonly IJobScheduler jobScheduler;

        /// <summary>
        /// Its root configuration, when present, overrides the liveness types in OrderConfig; the
        /// ?. checks fall back to OrderConfig when there is none.
        /// </summary>
        private readonly RootConfigurationCache rootConfigurationCache;
        private readonly OrderTransactionService orderTransactionService;
        /// <summary>
        /// Only AllowIdCaptureValidationSkips is read, and it is copied into the video
        /// identification start request.
        /// </summary>
        private readonly IOptions<VideoIdentificationConfig> videoIdentificationConfig;
        private readonly ILogger<AppRestBioService> logger;
        /// <summary>
        /// Produces the download links returned for the images of a reusable pre-validation
        /// document.
        /// </summary>
        private readonly IAccessTicketProvider accessTicketProvider;
        private readonly DocumentValidationService documentValidationService;

        /// <summary>
        /// Stores every dependency as given, with no null checks and no other work, so construction
        /// cannot fail on its own.
        /// </summary>
        public AppRestBioService(
            IOptions<GeneralConfig> generalConfig,
            IRestBioService restBioService,
            ApiSessionProvider apiSessionProvider,
            ITimeProvider timeProvider,
            EntitiesRepository entitiesRepository,
            RequestContext requestContext,
            AppDbContext dbContext,
            OrderService orderService,
            IOptions<OrderConfig> orderConfig,
            IHttpClientFactory httpClientFactory,
            BlobStorage blobStorage,
            IStringLocalizer<AppRestBioService> localizer,
            IOptions<AppGeneralConfig> appConfig,
            IJobScheduler jobScheduler,
            RootConfigurationCache rootConfigurationCache,
            OrderTransactionService orderTransactionService,
            IOptions<VideoIdentificationConfig> videoIdentificationConfig,
            ILogger<AppRestBioService> logger,
            IAccessTicketProvider accessTicketProvider,
            DocumentValidationService documentValidationService
            )
        {
            this.generalConfig = generalConfig;
            this.restBioService = restBioService;
            this.apiSessionProvider = apiSessionProvider;
            this.timeProvider = timeProvider;
            this.entitiesRepository = entitiesRepository;
            this.requestContext = requestContext;
            this.dbContext = dbContext;
            this.orderService = orderService;
            this.orderConfig = orderConfig;
            this.httpClientFactory = httpClientFactory;
            this.blobStorage = blobStorage;
            this.localizer = localizer;
            this.appConfig = appConfig;
            this.jobScheduler = jobScheduler;
            this.rootConfigurationCache = rootConfigurationCache;
            this.orderTransactionService = orderTransactionService;
            this.videoIdentificationConfig = videoIdentificationConfig;
            this.logger = logger;
            this.accessTicketProvider = accessTicketProvider;
            this.documentValidationService = documentValidationService;
        }

        /// <summary>
        /// Only FaceTecWithDocument starts the capture with the identification document. Unlisted liveness
        /// types throw (008 has the FaceTec 3D and FortFace SDK face capture providers).
        /// </summary>
        private (FaceCaptureProviders, bool) getFaceCaptureSettings(LivenessTypes livenessType)
        {
            FaceCaptureProviders faceCaptureProvider;
            bool startCaptureWithIdentificationDocument;

            // Example: FaceTecWithDocument yields (FaceTecLiveness3d, true), while FaceTec yields
            // the same provider with false. Adding a liveness type requires a new case here,
            // because the default throws before any remote session is requested.
            switch (livenessType)
            {
                case LivenessTypes.FortFace:
                    faceCaptureProvider = FaceCaptureProviders.FortFaceSdkLiveness;
                    startCaptureWithIdentificationDocument = false;
                    break;
                case LivenessTypes.FaceTec:
                    faceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d;
                    startCaptureWithIdentificationDocument = false;
                    break;
                case LivenessTypes.FaceTecWithDocument:
                    faceCaptureProvider = FaceCaptureProviders.FaceTecLiveness3d;
                    startCaptureWithIdentificationDocument = true;
                    break;
                default:
                    throw new NotImplementedException();
            }

            return (faceCaptureProvider, startCaptureWithIdentificationDocument);
        }

        /// <summary>
        /// A one-to-one mapping between the site's preference enum and the bio service's enum. Any
        /// value without an arm throws NotImplementedException, so a new preference needs a
        /// matching arm here.
        /// </summary>
        private static BioSessionPlatformPreferences getPlatformPreference(LivenessPlatformPreferences platformPreference)
        {
            return platformPreference switch
            {
                LivenessPlatformPreferences.NoPreference => BioSessionPlatformPreferences.NoPreference,
                LivenessPlatformPreferences.PreferMobile => BioSessionPlatformPreferences.PreferMobile,
                LivenessPlatformPreferences.RequireMobile => BioSessionPlatformPreferences.RequireMobile,
                _ => throw new NotImplementedException(),
            };
        }

        /// <summary>
        /// Sets only the provider and the document-capture flag. The caller sets TrustedOrigin, and
        /// PlatformPreference is left at its default, unlike the enrollment request, which sets it
        /// from configuration.
        /// </summary>
        private void fillStartLivenessSessionRequest(StartLivenessSessionRequest request, LivenessTypes livenessType)
        {
            (FaceCaptureProviders provider, bool captureIdentificationDocument) = getFaceCaptureSettings(livenessType);
            request.FaceCaptureProvider = provider;
            request.CaptureIdentificationDocument = captureIdentificationDocument;
        }

        /// <summary>
        /// Chooses the liveness type from the order's issue type. Example: a videoconference order
        /// with a root configuration whose VideoconferenceLivenessType is null falls back to
        /// OrderConfig. Issue types other than Presential and Videoconference throw, and this
        /// includes VideoIdentification.
        /// </summary>
        private LivenessTypes getLivenessType(Order order)
        {
            Melsano.AmpliaRegNg.Site.Entities.RootConfiguration rootConfiguration = this.rootConfigurationCache.Cache.RootConfiguration;

            return order.IssueType switch
            {
                IssueTypes.Presential => rootConfiguration?.PresentialLivenessType ?? orderConfig.Value.PresentialLivenessType,
                IssueTypes.Videoconference => rootConfiguration?.VideoconferenceLivenessType ?? orderConfig.Value.VideoconferenceLivenessType,
                _ => throw new NotImplementedException(),
            };
        }

        /// <summary>
        /// Uses the same fallback as getLivenessType but ignores the issue type: a non-null root
        /// configuration value wins, otherwise the OrderConfig value is used.
        /// </summary>
        private LivenessTypes getPreValidationLivenessType()
        {
            return rootConfigurationCache.Cache.RootConfiguration?.PreValidationLivenessType
                ?? orderConfig.Value.PreValidationLivenessType;
        }

        /// <summary>
        /// Opens an enrollment session whose subject identifier is the order number. When
        /// overrideExisting is true, an earlier enrollment for that subject is replaced. The chosen
        /// liveness type is returned so that the caller records a transaction subtype consistent
        /// with the session it started.
        /// </summary>
        private async Task<(string sessionUrl, Guid sessionId, LivenessTypes livenessType)> startEnrollmentSessionAsync(
            Order order,
            bool overrideExisting)
        {
            LivenessTypes livenessType = getPreValidationLivenessType();
            (FaceCaptureProviders provider, bool captureIdentificationDocument) = getFaceCaptureSettings(livenessType);

            var request = new StartBioEnrollmentSessionRequest()
            {
                TrustedOrigin = generalConfig.Value.SiteUrl,
                SubjectIdentifier = order.Number,
                DangerousOverrideIfAlreadyEnrolled = overrideExisting,
                FaceCaptureProvider = provider,
                CaptureIdentificationDocument = captureIdentificationDocument,
                PlatformPreference = getPlatformPreference(orderConfig.Value.PreValidationLivenessPlatformPreference),
            };

            StartBioSessionResponse response = await restBioService.StartEnrollmentSessionAsync(request);

            return (response.SessionUrl, response.SessionId, livenessType);
        }

        /// <summary>
        /// Returns the service's own session and subject ids instead of the ones passed in, because
        /// a redeemed ticket identifies its session by itself. The subject id is what later
        /// document matching uses as the face reference.
        /// </summary>
        private async Task<(Guid sessionId, Guid? subjectId, bool livenessSucceeded, int livenessAttempts, RestBioCompleteFailures? failure)>
            completeEnrollmentSessionAsync(Guid sessionId, string? ticket)
        {
            BioEnrollmentSessionStatusModel enrollmentSessionStatus;

            // With a null or empty ticket the current status is polled by session id; otherwise
            // the ticket is redeemed to complete the session. Both calls return the same status
            // model.
            if (string.IsNullOrEmpty(ticket))
            {
                enrollmentSessionStatus = await restBioService.GetEnrollmentSessionStatusAsync(sessionId);
            }
            else
            {
                enrollmentSessionStatus = await restBioService.CompleteEnrollmentSessionAsync(ticket);
            }

            // Both the overall Success and the liveness Success must be exactly true. A null in
            // either counts as not succeeded.
            bool livenessSucceeded = enrollmentSessionStatus.Success == true
                && enrollmentSessionStatus.LivenessStatus?.Success == true;

            RestBioCompleteFailures? failure = null;

            // An explicit failure from the service takes precedence. Otherwise a null liveness
            // Success means the session never finished, and a false one means liveness failed.
            // Example: Success false, liveness Success true and no Failure gives livenessSucceeded
            // false and failure LivenessFailed.
            if (enrollmentSessionStatus.Failure is not null)
            {
                failure = this.getEnrollmentFailure(enrollmentSessionStatus.Failure.Value);
            }
            else if (!livenessSucceeded)
            {
                failure = enrollmentSessionStatus.LivenessStatus?.Success == null
                    ? RestBioCompleteFailures.UnableToFinishLivenessSession
                    : RestBioCompleteFailures.LivenessFailed;
            }

            // Attempts default to 0 when the service reports no liveness status, so the order's
            // counters stay unchanged in that case.
            return (
                enrollmentSessionStatus.SessionId,
                enrollmentSessionStatus.SubjectId,
                livenessSucceeded,
                enrollmentSessionStatus.LivenessStatus?.AttemptCount ?? 0,
                failure);
        }

        /// <summary>
        /// Any enrollment failure other than the one listed is reported as LivenessFailed.
        /// </summary>
        private RestBioCompleteFailures getEnrollmentFailure(BioEnrollmentFailures value)
        {
            return value switch
            {
                BioEnrollmentFailures.AlreadyEnrolled => RestBioCompleteFailures.UnableToFinishLivenessSession,
                _ => RestBioCompleteFailures.LivenessFailed,
            };
        }

        /// <summary>
        /// Both validations run before the remote session is requested. A rejected order therefore
        /// leaves no session behind and no change on the order.
        /// </summary>
        public async Task<RestBioStartResponse> StartAsync(Order order)
        {
            this.orderService.ValidateLivenessOperationMoment(order);

            if (order.IssueType == IssueTypes.Videoconference)
            {
                this.orderService.ValidateVideoconferenceLiveness(order, true);
            }

            var request = new StartLivenessSessionRequest()
            {
                TrustedOrigin = this.generalConfig.Value.SiteUrl,
            };

            LivenessTypes livenessType = this.getLivenessType(order);
            this.fillStartLivenessSessionRequest(request, livenessType);

            var response = await this.restBioService.StartLivenessSessionAsync(request);

            // Resetting these fields means that a success from an earlier session no longer counts
            // once a new session exists. LivenessSessionCount counts sessions started, while
            // LivenessCount, updated on completion, counts attempts.
            order.LivenessSessionId = response.SessionId;
            order.LivenessSucceeded = false;
            order.LivenessBypassed = false;
            order.LivenessDate = null;
            order.LivenessSessionCount++;

            // For presential orders a new session invalidates a previously completed biometrics
            // step, which must be earned again by completing this session.
            if (order.IssueType == IssueTypes.Presential)
            {
                order.RemoveCompletedValidationStep(OrderValidationSteps.Biometrics);
            }

            this.entitiesRepository.AddEvent(this.requestContext.Agent, EventTypes.OrderLivenessSessionCreated, order,
                $"Session: {response.SessionId}");

            // The false argument selects the start subtype; CompleteAsync records the completion
            // subtype with true and the attempt count.
            this.orderTransactionService.AddOrderTransaction(order,
                OrderTransactionTypes.GetLivenessSubtype(livenessType, false));

            // Saving before the token is created guarantees that the session id CompleteAsync
            // compares against is stored by the time the client can use the token.
            await this.dbContext.SaveChangesAsync();

            // The client state token is tied only to the order id; the session identity is
            // enforced later by comparing against order.LivenessSessionId.
            var clientResponse = this.apiSessionProvider.CreateBioClientLiveness3dSession(order.Id);

            return new RestBioStartResponse
            {
                SessionUrl = response.SessionUrl,
                State = clientResponse.token,
            };
        }

        public async Task<RestBioCompleteResponse> CompleteAsync(Order order, RestBioCompleteRequest request)
        {
            // A completion is only possible after StartAsync has stored a session id; without one
            // nothing is called remotely.
            if (order.LivenessSessionId == null)
            {
                throw new ApiException(ErrorCodes.InvalidLivenessSessionId,
                                    $"Unable to find liveness session for order {order.Id}");
            }

            this.orderService.ValidateLivenessOperationMoment(order);

            if (order.IssueType == IssueTypes.Videoconference)
            {
                this.orderService.ValidateVideoconferenceLiveness(order, true);
            }

            LivenessSessionStatusModel response;

            // Same choice as for enrollment: poll the stored session when no ticket is sent,
            // otherwise redeem the ticket.
            if (string.IsNullOrEmpty(request.Ticket))
            {
                response = await this.restBioService.GetLivenessSessionStatusAsync(order.LivenessSessionId.Value);
            }
            else
            {
                response = await this.restBioService.CompleteLivenessSessionAsync(request.Ticket);
            }

            // A ticket can belong to any session, so its session is compared with the order's
            // current one. The check throws before any order field changes, which keeps a stale or
            // foreign session from overwriting the result.
            if (response.SessionId != order.LivenessSessionId)
            {
                throw new ApiException(ErrorCodes.InvalidArguments,
                    $"Liveness session {response.SessionId} is not the current liveness session of order {order.Id} ({order.LivenessSessionId})");
            }

            // The checks run in sequence and each later match overwrites the earlier failure.
            // Example: face liveness false with Success true gives LivenessFailed. Face liveness
            // status null gives UnableToFinishLivenessSession. Any Success other than true gives
            // RefusedOutdatedVersion whatever the face result.
            RestBioCompleteFailures? failure = null;

            if (response.FaceLivenessStatus?.Success == false)
            {
                failure = RestBioCompleteFailures.LivenessFailed;
            }

            if (response.FaceLivenessStatus?.Success == null)
            {
                failure = RestBioCompleteFailures.UnableToFinishLivenessSession;
            }


            if (response.Success != true)
            {
                failure = RestBioCompleteFailures.RefusedOutdatedVersion;
            }

            // Taken from the face liveness status alone and independent of response.Success; a
            // null status counts as false.
            order.LivenessSucceeded = response.FaceLivenessStatus?.Success ?? false;

            if (order.LivenessSucceeded)
            {
                // LivenessDate is set only on success. StartAsync already cleared it, so a failed
                // completion leaves it null.
                order.LivenessDate = this.timeProvider.Now;
            }

            var attemptCount = response.FaceLivenessStatus?.AttemptCount ?? 0;
            // Attempts add up across sessions. Example: 2 attempts in a first session and 3 in a
            // second give LivenessCount 5.
            order.LivenessCount += attemptCount;
            order.LivenessSessionId = response.SessionId;
            order.LivenessBypassed = false;

            if (order.IssueType == IssueTypes.Videoconference)
            {
                // Clears the pending action on the order's active videoconference; the
                // null-forgiving operator assumes the order has one.
                order.ActiveVideoConference!.ActionStep = null;
            }

            this.entitiesRepository.AddEvent(this.requestContext.Agent, EventTypes.OrderLivenessSessionCompleted, order,
                $"Session: {response.SessionId}, Attempts: {attemptCount}", new EventData()
                {
                    LivenessSuccess = order.LivenessSucceeded,
                });

            // The liveness type is resolved again from the current configuration instead of being
            // stored at start, so the completion subtype follows whatever the configuration says
            // now.
            LivenessTypes livenessType = this.getLivenessType(order);
            this.orderTransactionService.AddOrderTransaction(order,
                OrderTransactionTypes.GetLivenessSubtype(livenessType, true), attemptCount);

            await this.dbContext.SaveChangesAsync();

            return new RestBioCompleteResponse()
            {
                Failure = failure,
            };
        }

        /// <summary>
        ///   Starts the pre-validation liveness session: validates whether the holder may redo the liveness, resets the previously captured
        ///   pre-validation biometrics and starts a new enrollment liveness session.
        /// </summary>
        public async Task<PreValidationStartResponse> StartPreValidationEnrollmentAsync(Order order)
        {
            // Running out of attempts is reported as a failure response, not an exception, and the
            // order and remote service are left untouched.
            if (orderService.HasExhaustedPreValidationLivenessAttempts(order))
            {
                return new PreValidationStartResponse
                {
                    Failure = PreValidationStartFailures.ValidationAttemptsExceeded,
                };
            }

            // Runs before the new enrollment session is requested, so the earlier pre-validation
            // biometrics are reset even when starting the session then throws.
            await orderService.ResetPreValidationBiometricsAsync(order, false);

            // overrideExisting is true so that repeating the pre-validation replaces the
            // enrollment made for the same order number.
            var (sessionUrl, sessionId, livenessType) = await startEnrollmentSessionAsync(order, overrideExisting: true);

            order.LivenessSessionId = sessionId;
            order.LivenessSucceeded = false;
            order.LivenessBypassed = false;
            order.LivenessSessionCount++;

            // Pre-validation events carry no agent, unlike the liveness events of StartAsync.
            entitiesRepository.AddEvent(null, EventTypes.OrderPreValidationLivenessSessionCreated, order,
                $"Session: {sessionId}");

            orderTransactionService.AddOrderTransaction(order,
                OrderTransactionTypes.GetLivenessSubtype(livenessType, false));

            await dbContext.SaveChangesAsync();

            // The state token binds the order to this enrollment session id, which
            // CompletePreValidationEnrollmentAsync then receives as livenessSessionId.
            var clientResponse = apiSessionProvider.CreatePreValidationLiveness3dSession(order.Id, sessionId);

            return new PreValidationStartResponse
            {
                SessionUrl = sessionUrl,
                State = clientResponse.token,
            };
        }

        /// <summary>
        ///   Completes the pre-validation liveness session: stores the outcome, grabs the captured image and evaluates it with NorletraPSBio,
        ///   returning the ICAO warnings of the evaluation (a failed evaluation is reported as an internal error).
        /// </summary>
        public async Task<PreValidationLivenessCompleteResponse> CompletePreValidationEnrollmentAsync(
            Order order, Guid livenessSessionId, RestBioCompleteRequest request)
        {
            // The order's pre-validation liveness state is checked before any remote call.
            orderService.EnsureValidPreValidationLivenessState(order);

            (Guid sessionId, Guid? subjectId, bool livenessSucceeded, int livenessAttempts, RestBioCompleteFailures? failure) =
                await completeEnrollmentSessionAsync(livenessSessionId, request.Ticket);

            // These fields are written whether or not liveness succeeded. LivenessBioSubjectId
            // feeds the face reference used by later document matching and reusable-document
            // lookup.
            order.LivenessSessionId = sessionId;
            order.LivenessBioSubjectId = subjectId;
            order.LivenessSucceeded = livenessSucceeded;
            order.LivenessCount += livenessAttempts;

            orderTransactionService.AddOrderTransaction(order,
                OrderTransactionTypes.GetLivenessSubtype(getPreValidationLivenessType(), true), livenessAttempts);

            entitiesRepository.AddEvent(null, EventTypes.OrderPreValidationLivenessSessionCompleted, order,
                $"Session: {sessionId}, Attempts: {livenessAttempts}", new EventData() { LivenessSuccess = livenessSucceeded });

            // On failure the outcome, attempts, transaction and event are saved, but LivenessDate
            // stays unset and no image is fetched or evaluated.
            if (failure != null)
            {
                await dbContext.SaveChangesAsync();

                return new PreValidationLivenessCompleteResponse() { Failure = failure };
            }

            order.LivenessDate = this.timeProvider.Now;

            // Saving before the image is fetched and evaluated keeps the liveness success recorded
            // even when the steps below fail.
            await dbContext.SaveChangesAsync();

            (byte[] captureImage, string _, string mimeType) = await this.orderService.GetLivenessImageAsync(sessionId);

            EvaluateBiometricsResponse? icaoEvaluation;

            // Any exception from the photo evaluation becomes an InternalError response. The order
            // keeps its successful liveness, so only the response reports the error.
            try
            {
                icaoEvaluation = await this.orderService.EvaluatePreValidationPhotoAsync(order, captureImage);
            }
            catch (Exception)
            {
                return new PreValidationLivenessCompleteResponse { Failure = RestBioCompleteFailures.InternalError };
            }

            // A null evaluation leaves the warnings null, which the response passes through
            // unchanged.
            List<string>? icaoWarnings = icaoEvaluation?.IcaoWarnings;

            return new PreValidationLivenessCompleteResponse
            {
                ImageBase64 = Convert.ToBase64String(captureImage),
                MimeType = mimeType,
                PhotoState = apiSessionProvider.CreatePreValidationLiveness3dSession(order.Id, sessionId).token,
                IcaoWarnings = icaoWarnings,
                IcaoWarningsBlocking = (icaoWarnings?.Count > 0 && orderService.PreValidationIcaoWarningsAreBlocking(true)) == true,
            };
        }

        /// <summary>
        ///   Matches the submitted identification document to the holder face captured in pre-validation (or has the digital CNH validated)
        ///   and concludes the pre-validation document step.
        /// </summary>
        public async Task<SubmitPreValidationDocumentResponse> SubmitPreValidationDocumentAsync(
            Order order, SubmitPreValidationDocumentRequest request)
        {
            // The attempt limit is checked first, before request validation or blob reads, and is
            // reported as a failure response.
            if (orderService.HasExhaustedPreValidationDocumentAttempts(order))
            {
                return new SubmitPreValidationDocumentResponse
                {
                    Failure = PreValidationDocumentFailures.ValidationAttemptsExceeded,
                };
            }

            // Invalid combinations or content types throw ApiException here, before any blob is
            // read or order state is reset.
            bool isDigitalCnh = ensureValidPreValidationDocumentFiles(request);

            // Uploaded files are read from the Uploads folder by storage id. For a digital CNH the
            // single file takes the front's place and there is no back.
            BlobModel front = await getUploadedBlobAsync(isDigitalCnh ? request.DigitalCnh! : request.Front!);
            BlobModel? back = isDigitalCnh ? null : await getUploadedBlobAsync(request.Back!);

            // The previous document result is cleared before matching, so a failed attempt leaves
            // only the new match state on the order.
            orderService.ResetPreValidationDocument(order, false);

            // The DataValid path is taken only for a digital CNH that the validation service can
            // handle for this order. Otherwise the digital CNH goes through the local face match
            // like a front image.
            if (isDigitalCnh && documentValidationService.CanValidatePreValidationDigitalCnh(order))
            {
                return await submitPreValidationDigitalCnhToDataValidAsync(order, front);
            }

            PreValidationDocumentFailures? matchFailure = await matchPreValidationDocumentAsync(order, front);

            if (matchFailure != null)
            {
                // Keep the new match state (pending match session or failure) and the consumed attempt
                await dbContext.SaveChangesAsync();

                return new SubmitPreValidationDocumentResponse
                {
                    Failure = matchFailure,
                    MatchLevel = order.PreValidationDocumentMatchLevel,
                    AttemptsRemaining = orderService.GetPreValidationDocumentAttemptsRemaining(order),
                };
            }

            // Files are stored only after a successful match. Failures return above without
            // writing any holder file or blob.
            if (isDigitalCnh)
            {
                await savePreValidationDigitalCnhAsync(order, front);
            }
            else
            {
                await savePreValidationDocumentFilesAsync(order, front, back!);
            }

            await orderService.ConcludePreValidationDocumentAsync(order);

            // A null PreValidationDocumentFaceMatched is reported as false.
            return new SubmitPreValidationDocumentResponse
            {
                FaceMatched = order.PreValidationDocumentFaceMatched ?? false,
                MatchLevel = order.PreValidationDocumentMatchLevel,
                AttemptsRemaining = orderService.GetPreValidationDocumentAttemptsRemaining(order),
            };
        }

        /// <summary>
        ///   Submits the pre-validation digital CNH (a PDF) to be validated by the DataValid service. The DataValid service performs the face
        ///   matching itself, so the local face/document match is skipped. When the document is not approved, its blob is discarded.
        /// </summary>
        private async Task<SubmitPreValidationDocumentResponse> submitPreValidationDigitalCnhToDataValidAsync(
            Order order, BlobModel digitalCnh)
        {
            // The holder file is built but not added to the context until approved; its blob is
            // uploaded first because validation works from the stored file.
            HolderFile digitalCnhFile = createPreValidationDigitalCnhFile(order, digitalCnh);

            await blobStorage.PutAsync(BlobStorageFolders.HolderFiles, digitalCnhFile.Id, digitalCnh.Content);

            Melsano.AmpliaRegNg.Site.Entities.DocumentValidation? documentValidation = await documentValidationService
                .ValidatePreValidationDigitalCnhAsync(order, digitalCnhFile);

            // Example: a null validation gives DocumentNotValidated, an Error status gives
            // DataValidServiceError, and any other non-approved status gives
            // DataValidDocumentRejected. A null validation does not consume an attempt, but every
            // returned validation does.
            if (documentValidation == null || documentValidation.Status != DocumentValidationStatus.Approved)
            {
                await discardPreValidationDigitalCnhBlobAsync(order, digitalCnhFile.Id);

                if (documentValidation != null)
                {
                    order.PreValidationDocumentMatchCount++;
                }

                await dbContext.SaveChangesAsync();

                return new SubmitPreValidationDocumentResponse
                {
                    Failure = documentValidation == null ? PreValidationDocumentFailures.DocumentNotValidated
                        : documentValidation.Status == DocumentValidationStatus.Error ? PreValidationDocumentFailures.DataValidServiceError
                        : PreValidationDocumentFailures.DataValidDocumentRejected,
                    AttemptsRemaining = orderService.GetPreValidationDocumentAttemptsRemaining(order),
                };
            }

            // Approval counts as a consumed attempt and as a face match, because DataValid matches
            // the face itself. The file and validation record are added to the context only now.
            order.PreValidationDocumentMatchCount++;
            order.PreValidationDocumentFaceMatched = true;
            dbContext.HolderFiles.Add(digitalCnhFile);
            dbContext.DocumentValidations.Add(documentValidation);

            // Only Brazil orders carry CnhUploaded; other order types skip the flag.
            if (order is BrazilOrder brazilOrder)
            {
                brazilOrder.CnhUploaded = true;
            }

            await orderService.ConcludePreValidationDocumentAsync(order);

            return new SubmitPreValidationDocumentResponse
            {
                FaceMatched = true,
                AttemptsRemaining = orderService.GetPreValidationDocumentAttemptsRemaining(order),
            };
        }

        /// <summary>
        /// The file is linked through HolderId. The name is the localized DigitalCnh text plus an
        /// extension derived from the content type, and the subtype is always DigitalCnh.
        /// </summary>
        private HolderFile createPreValidationDigitalCnhFile(Order order, BlobModel digitalCnh)
        {
            return new HolderFile
            {
                Id = Guid.NewGuid(),
                HolderId = order.HolderId,
                FileName = localizer["DigitalCnh"] + Util.GetExtension(digitalCnh.ContentType),
                MimeType = digitalCnh.ContentType,
                Type = HolderFileTypes.IdentificationDocument.ToString(),
                CreationDate = timeProvider.Now,
                Subtype = HolderFileSubtypes.DigitalCnh,
                DocumentPart = DocumentParts.Complete,
                FromPreValidation = true,
            };
        }

        /// <summary>
        /// A failed delete is logged and swallowed so that the rejection response is still
        /// returned. The blob may then remain, with no holder file referencing it.
        /// </summary>
        private async Task discardPreValidationDigitalCnhBlobAsync(Order order, Guid fileId)
        {
            try
            {
                await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.HolderFiles, fileId);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to delete blob {FileId} from HolderFiles after the pre-validation digital CNH of order {OrderId} was not validated",
                    fileId, order.Id);
            }
        }

        /// <summary>
        ///   Digital CNH (a PDF containing a digital signature), or the front and the back of the document (images). Returns true when a
        ///   digital CNH was submitted.
        /// </summary>
        private bool ensureValidPreValidationDocumentFiles(SubmitPreValidationDocumentRequest request)
        {
            // A digital CNH must come alone. Example: a digital CNH plus a front throws
            // InvalidArguments even when the back is missing.
            if (request.DigitalCnh != null)
            {
                if (request.Front != null || request.Back != null)
                {
                    throw new ApiException(ErrorCodes.InvalidArguments,
                        "The digital CNH cannot be submitted along with the front and the back of a document");
                }

                // A digital CNH is rejected outside the Brazil flavour before its content type is
                // looked at.
                if (appConfig.Value.Flavour != Api.Flavours.Brazil)
                {
                    throw new ApiException(ErrorCodes.InvalidArguments,
                        "The digital CNH is only accepted on the Brazil flavour");
                }

                // Only PDF is accepted for the digital CNH, while front and back images also
                // accept PDF.
                if (!Util.IsPdf(request.DigitalCnh.MimeType))
                {
                    throw new ApiException(ErrorCodes.ContentTypeNotAllowed,
                        "Content type not allowed for the pre-validation digital CNH: '" + request.DigitalCnh.MimeType + "'");
                }

                return true;
            }

            // Without a digital CNH both sides are required; either one missing throws.
            if (request.Front == null || request.Back == null)
            {
                throw new ApiException(ErrorCodes.InvalidArguments,
                    "Either the front and the back of the document or the digital CNH must be submitted");
            }

            ensureValidPreValidationDocumentFile(request.Front);
            ensureValidPreValidationDocumentFile(request.Back);

            return false;
        }

        /// <summary>
        /// Accepts any content type that Util recognizes as an image or as a PDF, using the
        /// client-declared MIME type.
        /// </summary>
        private static void ensureValidPreValidationDocumentFile(PreValidationDocumentFile file)
        {
            if (!Util.IsImage(file.MimeType) && !Util.IsPdf(file.MimeType))
            {
                throw new ApiException(ErrorCodes.ContentTypeNotAllowed,
                    "Content type not allowed for the pre-validation document: '" + file.MimeType + "'");
            }
        }

        /// <summary>
        /// The content type is the one declared by the client, not one detected from the bytes.
        /// </summary>
        private async Task<BlobModel> getUploadedBlobAsync(PreValidationDocumentFile file)
        {
            return new BlobModel()
            {
                Content = await blobStorage.GetAsync(BlobStorageFolders.Uploads, file.StorageId),
                ContentType = file.MimeType,
            };
        }

        /// <summary>
        ///   Returns the failure when the document could not be matched (failed session or face match error), null on a successful match.
        /// </summary>
        private async Task<PreValidationDocumentFailures?> matchPreValidationDocumentAsync(Order order, BlobModel documentImage)
        {
            FaceImageReference? face = await this.getPreValidationFaceReferenceAsync(order);

            // Without a liveness subject or a holder photo there is nothing to match against. This
            // failure is returned without calling the service and without consuming an attempt.
            if (face == null)
            {
                return PreValidationDocumentFailures.DocumentNotValidated;
            }

            DocumentFaceMatchResult? matching = await runDocumentFaceMatchAsync(order, face, documentImage);

            // Null means the matching call threw; no attempt was counted because the counter is
            // only incremented after the call returns.
            if (matching == null)
            {
                return PreValidationDocumentFailures.InternalError;
            }

            // The session, level and matched flag are stored even when the faces do not match, so
            // the caller's save keeps the failed result.
            order.PreValidationDocumentMatchSessionId = matching.SessionId;
            order.PreValidationDocumentMatchLevel = matching.MatchLevel;
            order.PreValidationDocumentFaceMatched = matching.Matched;

            entitiesRepository.AddEvent(null, EventTypes.OrderPreValidationDocumentMatchCompleted, order,
                $"Session: {matching.SessionId}", new EventData()
                {
                    DocumentFaceMatched = order.PreValidationDocumentFaceMatched,
                    DocumentMatchLevel = order.PreValidationDocumentMatchLevel,
                });

            // Null when the document matched, which the caller treats as success.
            return matching.Failure;
        }

        /// <summary>
        /// The reusable-document lookup needs at least this many attempts remaining. Example: with
        /// 1 attempt remaining the lookup is skipped, so one attempt always stays for a normal
        /// submission.
        /// </summary>
        private const int MinAttemptsForReusableDocumentMatch = 2;

        /// <summary>
        /// The rejection threshold from configuration is sent as the minimum match level. Returns
        /// null only when the matching call throws, and in that case no attempt or transaction is
        /// recorded.
        /// </summary>
        private async Task<DocumentFaceMatchResult?> runDocumentFaceMatchAsync(
            Order order, FaceImageReference face, BlobModel documentImage)
        {
            Guid matchSessionId;

            try
            {
                var response = await restBioService.MatchIdentificationDocumentToFaceAsync(
                    new IdentificationDocumentFaceMatchingRequest
                    {
                        Face = face,
                        Document = new IdentificationDocumentReference
                        {
                            File = documentImage,
                        },
                        MinMatchLevel = orderConfig.Value.PreValidationDocumentMatchLevelRejectionThreshold,
                    });

                matchSessionId = response.SessionId;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to match the pre-validation document of order {OrderId} to the holder face", order.Id);

                return null;
            }

            // The attempt and the FaceMatch transaction are recorded once the service has accepted
            // the request, whatever the match outcome turns out to be.
            order.PreValidationDocumentMatchCount++;
            orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.FaceMatch);

            // Session details are cast with as, so details of another session type become null and
            // count as not matched.
            var matching = await restBioService.GetSessionDetailsAsync(matchSessionId) as BioIdentificationDocumentFaceMatchingSessionModel;

            // Example: with ResultMatchLevel 70 and MinMatchLevel 60 and no failure the faces
            // match; with 55 they do not. Any reported failure prevents a match.
            bool matched = matching != null && matching.Failure == null && matching.ResultMatchLevel >= matching.MinMatchLevel;

            return new DocumentFaceMatchResult(
                matchSessionId,
                matched,
                matching?.ResultMatchLevel,
                matched ? null : getMatchFailure(matching));
        }

        /// <summary>
        /// The result shared by normal submission and reusable-document matching: the session,
        /// whether it matched, the reported level, and a failure that is null only when matched.
        /// </summary>
        private record DocumentFaceMatchResult(
            Guid SessionId, bool Matched, int? MatchLevel, PreValidationDocumentFailures? Failure);

        /// <summary>
        ///   Looks for a document previously submitted by the same holder and matches it to the face captured in the current liveness
        ///   session. Requires a successful liveness session of the current order and enough remaining attempts.
        /// </summary>
        public async Task<FindPreValidationReusableDocumentResponse> FindPreValidationReusableDocumentAsync(Order order)
        {
            // An ineligible order gets a response with Found left at its default and only the
            // remaining attempts filled in; no lookup or remote call happens.
            if (!canMatchReusableDocument(order))
            {
                return new FindPreValidationReusableDocumentResponse()
                {
                    AttemptsRemaining = orderService.GetPreValidationDocumentAttemptsRemaining(order),
                };
            }

            (HolderFile front, HolderFile? back, string sourceOrderNumber)? candidate = await orderService.FindPreValidationReusableDocumentAsync(order);

            if (candidate == null)
            {
                return new FindPreValidationReusableDocumentResponse()
                {
                    AttemptsRemaining = orderService.GetPreValidationDocumentAttemptsRemaining(order),
                };
            }

            (HolderFile front, HolderFile? back, string sourceOrderNumber) = candidate.Value;

            // Only the front is read and matched. The back, when present, is returned as a link
            // only.
            byte[] frontContent = await blobStorage.GetAsync(BlobStorageFolders.HolderFiles, front.Id);

            // The face reference is the liveness bio subject, which canMatchReusableDocument has
            // already required to be non-null.
            var face = new FaceImageReference()
            {
                Subject = new BioSubjectReference() { Id = order.LivenessBioSubjectId },
            };

            var frontImage = new BlobModel() { Content = frontContent, ContentType = front.MimeType };

            DocumentFaceMatchResult? match = await runDocumentFaceMatchAsync(order, face, frontImage);

            // The event and save run only when the matching call returned, so a consumed attempt
            // is persisted even if the faces do not match.
            if (match is not null)
            {
                entitiesRepository.AddEvent(null, EventTypes.OrderPreValidationReusableDocumentMatched, order,
                    $"Session: {match.SessionId}, Source order: {sourceOrderNumber ?? order.Number}",
                    new EventData() { DocumentFaceMatched = match.Matched, DocumentMatchLevel = match.MatchLevel });

                await dbContext.SaveChangesAsync();
            }

            int attemptsRemaining = orderService.GetPreValidationDocumentAttemptsRemaining(order);

            // A missing or unsuccessful match returns no document and no reuse token.
            if (match?.Matched != true)
            {
                return new FindPreValidationReusableDocumentResponse()
                {
                    AttemptsRemaining = attemptsRemaining,
                };
            }

            // The token carries everything ReusePreValidationDocumentAsync needs, including the
            // liveness session id, so a newer liveness session invalidates it.
            string reuseState = apiSessionProvider.CreatePreValidationReusableDocumentSession(
                new PreValidationReusableDocumentSession()
                {
                    OrderId = order.Id,
                    LivenessSessionId = order.LivenessSessionId!.Value,
                    MatchSessionId = match.SessionId,
                    MatchLevel = match.MatchLevel,
                    FrontId = front.Id,
                    BackId = back?.Id,
                    SourceOrderNumber = sourceOrderNumber,
                }).token;

            var frontPhoto = toReusableDocumentImage(front);

            // A candidate without a back is a single-file document and is returned as DigitalCnh;
            // otherwise front and back are returned separately.
            return back == null ? new FindPreValidationReusableDocumentResponse()
            {
                Found = true,
                ReuseState = reuseState,
                DigitalCnh = frontPhoto,
                AttemptsRemaining = attemptsRemaining,
            }
            : new FindPreValidationReusableDocumentResponse()
            {
                Found = true,
                ReuseState = reuseState,
                Front = frontPhoto,
                Back = toReusableDocumentImage(back),
                AttemptsRemaining = attemptsRemaining,
            };
        }

        /// <summary>
        /// The link points at the holder-file download endpoint and is issued through the access
        /// ticket provider.
        /// </summary>
        private PreValidationReusableDocumentImage toReusableDocumentImage(HolderFile file)
        {
            return new PreValidationReusableDocumentImage()
            {
                Location = this.accessTicketProvider.GetDownloadLink(
                    $"/api/holders/{file.HolderId}/files/{file.Id}"),
                MimeType = file.MimeType,
            };
        }

        /// <summary>
        /// All conditions must hold. Example: an order with successful liveness, a subject id, no
        /// match attempt yet and 2 attempts remaining is eligible; one earlier match attempt makes
        /// it ineligible.
        /// </summary>
        private bool canMatchReusableDocument(Order order)
        {
            return orderConfig.Value.LivenessEnabled
                && order.LivenessSucceeded
                && order.LivenessSessionId != null
                && order.LivenessBioSubjectId != null
                && order.PreValidationDocumentMatchCount == 0
                && orderService.GetPreValidationDocumentAttemptsRemaining(order) >= MinAttemptsForReusableDocumentMatch;
        }

        /// <summary>
        ///   Confirms the reuse of a document found by FindPreValidationReusableDocument for the current liveness session: the earlier match
        ///   result is applied to the order and, when the document comes from another order, its files are copied for the current order.
        /// </summary>
        public async Task<SubmitPreValidationDocumentResponse> ReusePreValidationDocumentAsync(Order order, PreValidationReusableDocumentSession session)
        {
            // The token must belong to this order and to its current successful liveness session;
            // otherwise nothing is changed.
            if (session.OrderId != order.Id || order.LivenessSessionId != session.LivenessSessionId || !order.LivenessSucceeded)
            {
                throw new ApiException(ErrorCodes.InvalidArguments,
                    $"The reusable document session is not valid for the current liveness of order {order.Id}");
            }

            // One query loads both files. When BackId is null the second condition matches
            // nothing, so only the front can be returned.
            var files = await dbContext.HolderFiles
                .Where(hf => hf.Id == session.FrontId || hf.Id == session.BackId)
                .ToListAsync();

            HolderFile front = files.SingleOrDefault(hf => hf.Id == session.FrontId)
                ?? throw new ApiException(ErrorCodes.NotFound, $"Reusable document front '{session.FrontId}' not found");

            // A back is required only when the token names one; a named back that is missing
            // throws NotFound.
            HolderFile? back = session.BackId == null ? null
                : files.SingleOrDefault(hf => hf.Id == session.BackId)
                  ?? throw new ApiException(ErrorCodes.NotFound, $"Reusable document back '{session.BackId}' not found");

            // Reset first, then apply the match result carried by the token instead of matching
            // again.
            orderService.ResetPreValidationDocument(order, false);

            order.PreValidationDocumentMatchSessionId = session.MatchSessionId;
            order.PreValidationDocumentMatchLevel = session.MatchLevel;
            order.PreValidationDocumentFaceMatched = true;

            // A null source order number means the files already belong to this order and are kept
            // as they are. The event then falls back to the current order number.
            if (session.SourceOrderNumber != null)
            {
                // The source document images are fresh copies of the source order files, so the current order holds its own history
                if (back == null)
                {
                    await this.copyAsPreValidationDocumentAsync(order, front, localizer["DigitalCnh"]);
                }
                else
                {
                    await this.copyAsPreValidationDocumentAsync(order, front, localizer["FrontImage"]);
                    await this.copyAsPreValidationDocumentAsync(order, back, localizer["BackImage"]);
                }

                // CnhUploaded is set only for Brazil orders reusing a file of the DigitalCnh
                // subtype from another order.
                if (order is BrazilOrder brazilOrder && front.Subtype == HolderFileSubtypes.DigitalCnh)
                {
                    brazilOrder.CnhUploaded = true;
                }
            }

            entitiesRepository.AddEvent(null, EventTypes.OrderPreValidationDocumentReused, order,
                "Source order: " + (session.SourceOrderNumber ?? order.Number));

            await orderService.ConcludePreValidationDocumentAsync(order);

            return new SubmitPreValidationDocumentResponse
            {
                FaceMatched = true,
                MatchLevel = order.PreValidationDocumentMatchLevel,
                AttemptsRemaining = orderService.GetPreValidationDocumentAttemptsRemaining(order),
            };
        }

        /// <summary>
        ///   Copies the blob and metadata of a holder file of another order so that the current order holds a file of its own.
        /// </summary>
        private async Task copyAsPreValidationDocumentAsync(Order order, HolderFile source, string name)
        {
            // Copies the type, subtype and document part from the source, marks the file as from
            // pre-validation, and takes its name from the given localized text plus the extension
            // derived from the MIME type.
            var hf = new HolderFile
            {
                Id = Guid.NewGuid(),
                HolderId = order.HolderId,
                FileName = name + Util.GetExtension(source.MimeType),
                MimeType = source.MimeType,
                Type = source.Type,
                CreationDate = timeProvider.Now,
                Subtype = source.Subtype,
                DocumentPart = source.DocumentPart,
                FromPreValidation = true,
            };

            // The blob copy happens before the file is tracked, so a failed copy adds no holder
            // file.
            await blobStorage.CopyAsync(BlobStorageFolders.HolderFiles, source.Id, BlobStorageFolders.HolderFiles, hf.Id);
            dbContext.HolderFiles.Add(hf);
        }

        private async Task<FaceImageReference?> getPreValidationFaceReferenceAsync(Order order)
        {
            // The liveness subject is preferred; the holder photo looked up by order number is the
            // fallback, and null is returned when neither exists.
            if (order.LivenessBioSubjectId != null)
            {
                // The bio subject of the pre-validation liveness
                return new FaceImageReference
                {
                    Subject = new BioSubjectReference
                    {
                        Id = order.LivenessBioSubjectId,
                    },
                };
            }

            (byte[] content, string contentType)? holderPhoto = await orderService.GetHolderPhotoContentAsync(order.Number);

            if (holderPhoto == null)
            {
                return null;
            }

            return new FaceImageReference
            {
                File = new BlobModel
                {
                    Content = holderPhoto.Value.content,
                    ContentType = holderPhoto.Value.contentType,
                },
            };
        }

        /// <summary>
        /// Example: DocumentPortraitNonProcessable gives FaceNotFoundInDocument, FaceMatchingFailed
        /// gives FaceImageQualityInsufficient, and anything else gives FacesDoNotMatch. This
        /// includes a null model and a match below the minimum level with no failure.
        /// </summary>
        private static PreValidationDocumentFailures getMatchFailure(BioIdentificationDocumentFaceMatchingSessionModel? matching)
        {
            return matching?.Failure switch
            {
                DocumentFaceMatchingFailures.DocumentPortraitNonProcessable => PreValidationDocumentFailures.FaceNotFoundInDocument,
                DocumentFaceMatchingFailures.FaceMatchingFailed => PreValidationDocumentFailures.FaceImageQualityInsufficient,
                _ => PreValidationDocumentFailures.FacesDoNotMatch,
            };
        }

        private async Task savePreValidationDocumentFilesAsync(Order order, BlobModel front, BlobModel back)
        {
            var blobModels = new List<(string name, BlobModel blobModel, HolderFileTypes type, DocumentParts? documentPart)>
            {
                (localizer["FrontImage"] + Util.GetExtension(front.ContentType), front,
                    HolderFileTypes.IdentificationDocument, DocumentParts.Front),
                (localizer["BackImage"] + Util.GetExtension(back.ContentType), back,
                    HolderFileTypes.IdentificationDocument, DocumentParts.Back),
            };

            // One subtype applies to every entry in the list, so on the Brazil flavour both front
            // and back are stored as CnhFront; on other flavours the subtype is null.
            await saveSessionBlobsAsHolderFilesAsync(
                order,
                blobModels,
                true,
                appConfig.Value.Flavour == Api.Flavours.Brazil ? HolderFileSubtypes.CnhFront : null);
        }

        private async Task savePreValidationDigitalCnhAsync(Order order, BlobModel digitalCnh)
        {
            var blobModels = new List<(string name, BlobModel blobModel, HolderFileTypes type, DocumentParts? documentPart)>
            {
                (localizer["DigitalCnh"] + Util.GetExtension(digitalCnh.ContentType), digitalCnh,
                    HolderFileTypes.IdentificationDocument, DocumentParts.Complete),
            };

            // Stored as a single Complete document part with the DigitalCnh subtype.
            await saveSessionBlobsAsHolderFilesAsync(order, blobModels, true, HolderFileSubtypes.DigitalCnh);

            if (order is BrazilOrder brazilOrder)
            {
                brazilOrder.CnhUploaded = true;
            }
        }

        /// <summary>
        /// Every entry becomes a new holder file linked through the Holder navigation. Its blob is
        /// uploaded before the file is tracked, so if an upload throws, blobs uploaded earlier
        /// remain while nothing is saved.
        /// </summary>
        private async Task saveSessionBlobsAsHolderFilesAsync(
            Order order,
            List<(string name, BlobModel blobModel, HolderFileTypes type, DocumentParts? documentPart)> blobModels,
            bool fromPreValidation,
            HolderFileSubtypes? subtype = null)
        {
            foreach ((string name, BlobModel blobModel, HolderFileTypes type, DocumentParts? documentPart) in blobModels)
            {
                var hf = new HolderFile()
                {
                    Id = Guid.NewGuid(),
                    Holder = order.Holder,
                    FileName = name,
                    MimeType = blobModel.ContentType,
                    Type = type.ToString(),
                    CreationDate = timeProvider.Now,
                    Subtype = subtype,
                    DocumentPart = documentPart,
                    FromPreValidation = fromPreValidation,
                };

                await blobStorage.PutAsync(BlobStorageFolders.HolderFiles, hf.Id, blobModel.Content);
                this.dbContext.HolderFiles.Add(hf);
            }
        }

        /// <summary>
        /// Ignores a videoconference that is not the order's active one; otherwise its pending
        /// action step is cleared and saved.
        /// </summary>
        public async Task CancelLiveness3dAsync(VideoConference videoconference, VideoconferenceLiveness3dCancellationRequest request) {
            if (!videoconference.Order.ActiveVideoConferenceId.HasValue || (videoconference.Order.ActiveVideoConferenceId.Value != videoconference.Id)) {
                return;
            }

            videoconference.ActionStep = null;
            await this.dbContext.SaveChangesAsync();
        }

        public async Task<VideoConferenceFaceAuthenticationResponse> AuthenticateVideoConferenceFaceAsync(Order order)
        {
            // The moment is validated first, and then remaining attempts are checked before
            // anything is read or sent.
            this.orderService.ValidateVideoConferenceFaceAuthenticationMoment(order);

            int attemptsRemaining = this.orderService.GetFaceAuthenticationAttemptsRemaining(order);

            if (attemptsRemaining <= 0)
            {
                return new VideoConferenceFaceAuthenticationResponse()
                {
                    Failure = VideoConferenceFaceAuthenticationFailures.ValidationAttemptsExceeded,
                };
            }

            // The face image is read from the Temp folder under the active videoconference's id. A
            // missing image is an InternalError that consumes no attempt.
            var content = await this.blobStorage.GetIfExistsAsync(BlobStorageFolders.Temp, order.ActiveVideoConference!.Id);

            if (content == null)
            {
                return new VideoConferenceFaceAuthenticationResponse()
                {
                    Failure = VideoConferenceFaceAuthenticationFailures.InternalError,
                    AttemptsRemaining = attemptsRemaining,
                };
            }

            // The subject is referenced by the order number, which is the identifier used when the
            // enrollment session is started. The MIME type is detected from the image bytes, and
            // 2D liveness is not requested.
            var request = new BioAuthenticationRequest()
            {
                Subject = new BioSubjectReference()
                {
                    Identifier = order.Number,
                },
                FaceImage = new BlobModel
                {
                    Content = content,
                    ContentType = Util.GetImageMimeTypeByBytes(content),
                },
                CheckLiveness2d = false,
            };

            var response = await this.restBioService.AuthenticateAsync(request);

            // Each authentication counts as an attempt whatever the outcome; the date is set only
            // on success and cleared otherwise.
            order.FaceAuthenticationSessionId = response.SessionId;
            order.FaceAuthenticationSucceeded = response.Success;
            order.FaceAuthenticationDate = response.Success ? timeProvider.Now : null;
            order.FaceAuthenticationCount++;

            this.entitiesRepository.AddEvent(this.requestContext.Agent, EventTypes.OrderVideoConferenceFaceAuthenticationCompleted, order,
                $"Session: {response.SessionId}, Success: {response.Success}{(response.Failure != null ? $", Failure: {response.Failure}" : "")}");

            this.orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.FaceAuthentication);

            await this.dbContext.SaveChangesAsync();

            return new VideoConferenceFaceAuthenticationResponse()
            {
                Failure = response.Failure == null ? null : getFaceAuthenticationFailure(response.Failure.Value),
                AttemptsRemaining = this.orderService.GetFaceAuthenticationAttemptsRemaining(order),
            };
        }

        /// <summary>
        /// TimedOut maps to FaceCaptureTimeout and LivenessFailed to FaceLivenessFailed. NoMatch
        /// and any unmapped failure both become FacesAreFromDifferentSubjects.
        /// </summary>
        private static VideoConferenceFaceAuthenticationFailures getFaceAuthenticationFailure(BioAuthenticationFailures value)
        {
            return value switch
            {
                BioAuthenticationFailures.LivenessFailed => VideoConferenceFaceAuthenticationFailures.FaceLivenessFailed,
                BioAuthenticationFailures.NoMatch => VideoConferenceFaceAuthenticationFailures.FacesAreFromDifferentSubjects,
                BioAuthenticationFailures.TimedOut => VideoConferenceFaceAuthenticationFailures.FaceCaptureTimeout,
                _ => VideoConferenceFaceAuthenticationFailures.FacesAreFromDifferentSubjects,
            };
        }

        public async Task<RestBioStartResponse> StartVideoIdentificationAsync(Order order)
        {
            // Only VideoIdentification orders may start this session; others throw before any
            // request is built.
            if (order.IssueType != IssueTypes.VideoIdentification)
            {
                throw new NotImplementedException();
            }

            var request = new StartVideoIdentificationSessionRequest()
            {
                TrustedOrigin = this.generalConfig.Value.SiteUrl,
                SubjectIdentifier = order.Number,
                AllowIdCaptureValidationSkips = this.videoIdentificationConfig.Value.AllowIdCaptureValidationSkips,
            };


            // For Paraguay holders the service is told which document to expect; an identification
            // type other than Cedula or Passport throws before the session starts.
            if (order.Holder is ParaguayHolder paraguayHolder)
            {
                request.ExpectedIdCaptureParams = new IdentificationDocumentParams()
                {
                    IdNumber = paraguayHolder.Identification,
                    DocumentType = paraguayHolder.IdentificationType switch
                    {
                        ParaguayDocumentTypes.Cedula => "Government Issued Photo ID",
                        ParaguayDocumentTypes.Passport => "Passport",
                        _ => throw new NotImplementedException(),
                    }
                };
            }

            var response = await restBioService.StartVideoIdentificationSessionAsync(request);

            // Only the session id is stored on the order here; the result is read when the session
            // completes.
            order.VideoIdentificationSessionId = response.SessionId;

            this.entitiesRepository.AddEvent(null, EventTypes.OrderVideoIdentityVerificationSessionCreated, order,
                $"Session: {response.SessionId}");

            this.orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.VideoIdentificationSession);

            await dbContext.SaveChangesAsync();

            // The state token is created after the save, so the stored session id is in place when
            // the client completes.
            var clientResponse = apiSessionProvider.CreateVideoIdentificationSession(order);

            return new RestBioStartResponse()
            {
                SessionUrl = response.SessionUrl,
                State = clientResponse.token,
            };
        }

        public async Task<RestBioCompleteVideoIdentificationResponse> CompleteVideoIdentificationAsync(
            Order order, RestBioCompleteRequest request)
        {
            // The issuer session is validated before the stored session id and the issue type are
            // checked.
            this.orderService.ValidateVideoIdentificationIssuerSession(order, true);

            if (order.VideoIdentificationSessionId == null)
            {
                throw new ApiException(ErrorCodes.InvalidVideoIdentificationSessionId,
                                    $"Unable to find video identification session for order {order.Id}");
            }

            if (order.IssueType != IssueTypes.VideoIdentification)
            {
                throw new NotImplementedException();
            }

            VideoIdentificationSessionStatusModel videoIdentificationSessionStatus;

            // Same choice as the other completions: poll the stored session when no ticket is
            // sent, otherwise redeem the ticket.
            if (string.IsNullOrEmpty(request.Ticket))
            {
                videoIdentificationSessionStatus = await restBioService.GetVideoIdentificationSessionStatusAsync(order.VideoIdentificationSessionId.Value);
            }
            else
            {
                videoIdentificationSessionStatus = await restBioService.CompleteVideoIdentificationSessionAsync(request.Ticket);
            }

            // An unsuccessful session returns before any order field changes or blob is written.
            // Without a reported failure the response is UnableToFinishSession.
            if (videoIdentificationSessionStatus.Success != true)
            {
                return new RestBioCompleteVideoIdentificationResponse()
                {
                    Failure = videoIdentificationSessionStatus.Failure == null ? RestBioCompleteVideoIdentificationFailures.UnableToFinishSession
                    : getFailure(videoIdentificationSessionStatus.Failure.Value),
                };
            }

            // A missing ID-capture status counts as no waived criteria. The whole session status
            // is serialized to JSON and kept under a new blob id.
            order.VideoIdentificationWaivedCriteriaAcceptance = videoIdentificationSessionStatus.IdCaptureStatus?.AcceptedWithWaivedCriteria ?? false;
            var videoIdentificationDataJson = new VideoIdentificationDataJson(videoIdentificationSessionStatus);
            order.VideoIdentificationResponseBlobId = Guid.NewGuid();
            await blobStorage.PutStringAsync(BlobStorageFolders.videoIdentificationResponses, order.VideoIdentificationResponseBlobId.Value,
                videoIdentificationDataJson.Serialize());

            VideoIdentificationPlaybackModel playback = await restBioService.GetVideoIdentificationPlaybackAsync(order.VideoIdentificationSessionId.Value);

            // The playback video is streamed from the service's URL straight into a new blob
            // without being buffered in full.
            var client = httpClientFactory.CreateClient(this.GetType().FullName!);
            using Stream videoPlaybackStream = await client.GetStreamAsync(playback.Url);

            order.VideoIdentificationBlobId = Guid.NewGuid();
            using (Stream videoPlaybackStreamCopy = await blobStorage.OpenWriteAsync(BlobStorageFolders.VideoIdentificationVideos, order.VideoIdentificationBlobId.Value))
            {
                videoPlaybackStream.CopyTo(videoPlaybackStreamCopy);
            }

            var blobModels = new List<(string name, BlobModel blobModel, HolderFileTypes type, DocumentParts? documentPart)>();

            // For Paraguay holders the given names and surnames are overwritten with the names
            // read from the document. The null-forgiving operators assume the document data and
            // fields are present.
            var data = await restBioService.GetSessionResultDataAsync(order.VideoIdentificationSessionId.Value);

            if (order.Holder is ParaguayHolder paraguayHolder)
            {
                paraguayHolder.GivenNames = data.DocumentData!.Fields!.FirstName!;
                paraguayHolder.Surnames = data.DocumentData.Fields.LastName!;
            }

            if (data.FaceData != null)
            {
                blobModels.Add((localizer["FaceData"] + Util.GetExtension(data.FaceData.FaceImage!.ContentType), data.FaceData.FaceImage,
                    HolderFileTypes.VideoIdentification, null));
            }

            // Front and back images take a file type that depends on the flavour: Croatia uses
            // IdentityCard, Dominican uses SelfDeclaration, and every other flavour uses
            // VideoIdentification.
            HolderFileTypes documentImageType = appConfig.Value.Flavour switch
            {
                Api.Flavours.Brazil => HolderFileTypes.VideoIdentification,
                Api.Flavours.Croatia => HolderFileTypes.IdentityCard,
                Api.Flavours.Dominican => HolderFileTypes.SelfDeclaration,
                _ => HolderFileTypes.VideoIdentification,
            };

            // The list is built as face image, back, front and face crop, and each image is added
            // only when the service returned it.
            if (data.DocumentData?.BackImage != null)
            {
                blobModels.Add((localizer["BackImage"] + Util.GetExtension(data.DocumentData.BackImage.ContentType),
                    data.DocumentData.BackImage, documentImageType, null));
            }
            if (data.DocumentData?.FrontImage != null)
            {
                blobModels.Add((localizer["FrontImage"] + Util.GetExtension(data.DocumentData.FrontImage.ContentType),
                    data.DocumentData.FrontImage, documentImageType, null));
            }
            if (data.DocumentData?.FaceCropImage != null)
            {
                blobModels.Add((localizer["FaceCropImage"] + Util.GetExtension(data.DocumentData.FaceCropImage.ContentType),
                    data.DocumentData.FaceCropImage, HolderFileTypes.VideoIdentification, null));
            }

            // These files are not marked as pre-validation and carry no subtype.
            await saveSessionBlobsAsHolderFilesAsync(order, blobModels, false);

            order.VideoIdentificationReportBlobId = Guid.NewGuid();

            using Stream restBioReportStream = await restBioService.OpenResultReportAsync(order.VideoIdentificationSessionId.Value);
            // The result report is streamed into a new blob just like the video.
            using (Stream reportCopy = await blobStorage.OpenWriteAsync(BlobStorageFolders.VideoIdentificationReports, order.VideoIdentificationReportBlobId.Value))
            {
                restBioReportStream.CopyTo(reportCopy);
            }

            // The biometrics step is completed only when the order type enables it; the document
            // properties step is always completed.
            if (order.Type.BiometricsStepEnabled)
            {
                order.SetCompletedValidationStep(OrderValidationSteps.Biometrics);
            }

            // The notification is built before the document properties step is marked complete,
            // and it is enqueued only after the save, so the job runs against stored data.
            var notification = orderService.GetEarlyKey2NotificationIfConfigured(order);
            order.SetCompletedValidationStep(OrderValidationSteps.DocumentProperties);

            await this.dbContext.SaveChangesAsync();

            notification?.Enqueue(this.jobScheduler);

            // Success returns an empty response, with no failure set.
            return new RestBioCompleteVideoIdentificationResponse();
        }

        /// <summary>
        /// The document capture failure is reported as
        /// InsufficientImageQuality. Anything unmapped becomes UnableToFinishSession.
        /// </summary>
        private RestBioCompleteVideoIdentificationFailures getFailure(VideoIdentificationFailures value)
        {
            return value switch
            {
                VideoIdentificationFailures.DocumentCaptureFailed => RestBioCompleteVideoIdentificationFailures.InsufficientImageQuality,
                _ => RestBioCompleteVideoIdentificationFailures.UnableToFinishSession,
            };
        }
    }
}
