/*
 * Runs biometric verification sessions from creation to completion. A Create*SessionAsync wrapper
 * calls CreateSessionAsync, which resolves each setting from the request, then the subscription,
 * then bioConfig, checks that the chosen providers are enabled and checks transaction limits
 * before it stores the session. GenerateStartResponseAsync builds a session URL carrying a
 * main-connection ticket, and StartConnectionAsync redeems that ticket once. The client then polls
 * HandleConnectionStatusRequestAsync, can ask for auxiliary tickets or QR codes, and receives a
 * complete ticket once the session has ended, which CompleteBioSessionAsync redeems once. Two
 * pieces of state are shared: the scoped RequestContext, whose subscription and agent are replaced
 * by those of the ticket or session, and AppDbContext, whose SaveChangesAsync commits the
 * repository changes. Face and document references are loaded separately, with a ReadBioSubject
 * permission check whenever a stored entity is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using System.Threading;
using Melsano.Abstractions;
using Melsano.FaceTec.Client;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Connections;
using Melsano.TelreTo.Site.ClientAppApi.Geolocation;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using RT.Comb;
using Melsano.Datavalid.Client;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioService
{
    /// <summary>
    /// Configuration is read through .Value each time it is used. bioConfig is the last fallback
    /// for every session setting that the request and the subscription leave unset. The provider
    /// option objects decide which capture and identity providers are allowed and reported as
    /// available.
    /// </summary>
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<BioConfig> bioConfig;
    private readonly IOptions<FortFaceConfig> fortFaceConfig;
    private readonly IOptions<FaceTecOptions> faceTecConfig;
    private readonly IOptions<DatavalidOptions> datavalidOptions;

    /// <summary>
    /// Supplies the Guid ids given to new sessions and connections, before they are added to a
    /// repository.
    /// </summary>
    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;
    private readonly IAuthorizationService authorizationService;
    /// <summary>
    /// Scoped request state. CompleteBioSessionAsync and StartConnectionAsync replace its
    /// subscription, and StartConnectionAsync can also replace its agent, with values stored on the
    /// ticket or session. Later permission checks and lookups in the same request therefore see the
    /// session's owner.
    /// </summary>
    private readonly RequestContext requestContext;
    private readonly FaceTecService faceTecService;
    private readonly FaceTecRepository faceTecRepository;

    private readonly BioSessionsRepository bioSessionsRepository;
    private readonly BioSubjectsRepository bioSubjectsRepository;
    private readonly BioIdentificationDocumentsRepository bioDocumentsRepository;

    private readonly BioEnrollmentService bioEnrollmentService;
    private readonly BioAuthenticationService bioAuthenticationService;
    private readonly BioIdentificationService bioIdentificationService;
    private readonly BioSubjectsService bioSubjectsService;

    public BioSessionsRepository BioSessionsRepository => bioSessionsRepository;
    private readonly ApiSessionProvider apiSessionProvider;
    private readonly AppDbContext dbContext;

    /// <summary>
    /// Looked up by subscription id for per-subscription overrides: providers, platform preference,
    /// geolocation, the return-URL whitelist, theme, assets version and page settings.
    /// </summary>
    private readonly SubscriptionCache subscriptionCache;
    private readonly BioSessionTransactionService bioSessionTransactionService;

    /// <summary>
    /// Lower-case MIME types accepted for face images. The checks lower-case their input before
    /// looking it up here, so "IMAGE/PNG" passes while "image/webp" does not. Document checks add
    /// their own extra types on top of this list.
    /// </summary>
    private static readonly List<string> supportedImageContentTypes = ["image/jpeg", "image/png", "image/jpg"];

    /// <summary>
    /// List of step validations that will get redacted (information about the validations that don't pass)
    /// </summary>
    private static readonly HashSet<FaceTecIdScanValidationStrategies> redactedIdScanImprovements = new() {
        FaceTecIdScanValidationStrategies.WatermarkAndHologramStatus,
        FaceTecIdScanValidationStrategies.FaceOnDocumentStatus,
        FaceTecIdScanValidationStrategies.TextOnDocumentStatus,
        FaceTecIdScanValidationStrategies.ExpectedMediaStatus,
        FaceTecIdScanValidationStrategies.UnexpectedMediaEncountered,
        FaceTecIdScanValidationStrategies.IsUniversalIdMode
    };

    /// <summary>
    /// Only stores the injected collaborators; no lookups or validation happen at construction.
    /// </summary>
    public BioService(
        IOptions<GeneralConfig> generalConfig,
        IOptions<BioConfig> bioConfig,
        IOptions<FortFaceConfig> fortFaceConfig,
        IOptions<FaceTecOptions> faceTecConfig,
        IOptions<DatavalidOptions> datavalidOptions,
        ICombProvider combProvider,
        ITimeProvider timeProvider,
        IAuthorizationService authorizationService,
        RequestContext requestContext,
        FaceTecService faceTecService,
        FaceTecRepository faceTecRepository,
        BioSessionsRepository bioSessionsRepository,
        BioSubjectsRepository bioSubjectsRepository,
        BioIdentificationDocumentsRepository bioDocumentsRepository,
        BioEnrollmentService bioEnrollmentService,
        BioAuthenticationService bioAuthenticationService,
        BioIdentificationService bioIdentificationService,
        BioSubjectsService bioSubjectsService,
        ApiSessionProvider apiSessionProvider,
        AppDbContext dbContext,
        SubscriptionCache subscriptionCache,
        BioSessionTransactionService bioSessionTransactionService)
    {
        this.generalConfig = generalConfig;
        this.bioConfig = bioConfig;
        this.fortFaceConfig = fortFaceConfig;
        this.faceTecConfig = faceTecConfig;
        this.datavalidOptions = datavalidOptions;

        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.authorizationService = authorizationService;
        this.requestContext = requestContext;
        this.faceTecService = faceTecService;
        this.faceTecRepository = faceTecRepository;

        this.bioSessionsRepository = bioSessionsRepository;
        this.bioSubjectsRepository = bioSubjectsRepository;
        this.bioDocumentsRepository = bioDocumentsRepository;

        this.bioEnrollmentService = bioEnrollmentService;
        this.bioAuthenticationService = bioAuthenticationService;
        this.bioIdentificationService = bioIdentificationService;
        this.bioSubjectsService = bioSubjectsService;
        this.apiSessionProvider = apiSessionProvider;
        this.dbContext = dbContext;
        this.subscriptionCache = subscriptionCache;
        this.bioSessionTransactionService = bioSessionTransactionService;
    }

    /// <summary>
    /// A missing face becomes an ApiException with BioSubjectFaceImageNotFound, so callers use the
    /// result without a null check. The session and document getters below follow the same pattern.
    /// </summary>
    public async Task<BioSubjectFaceImage> GetRequiredFaceAsync(Guid id)
    {
        return await this.bioSubjectsRepository.GetFaceByIdAsync(id) ?? throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSubjectFaceImageNotFound,
            $"BioSubjectFaceImage not found: {id}");
    }

    public async Task<BioSession> GetRequiredBioSessionAsync(Guid id)
    {
        return await this.bioSessionsRepository.GetByIdAsync(id) ?? throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSessionNotFound,
            $"BioSession not found: {id}");
    }

    /// <summary>
    /// Loads by id first, throwing BioSessionNotFound when nothing is found, then castSession turns
    /// a wrong subtype into BioSessionTypeMismatch. For example, asking for a
    /// BioAuthenticationSession with an enrollment session's id gives the mismatch error, not
    /// not-found.
    /// </summary>
    public async Task<T> GetRequiredBioSessionAsync<T>(Guid id)
        where T : BioSession
    {
        var session = await this.GetRequiredBioSessionAsync(id);
        return this.castSession<T>(session);
    }

    public async Task<BioIdentificationDocument> GetRequiredIdentificationDocumentAsync(Guid id)
    {
        return await this.bioDocumentsRepository.GetByIdAsync(id) ?? throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioIdentificationDocumentNotFound,
            $"BioIdentificationDocument not found: {id}");
    }

    /// <summary>
    /// Guard used when FortFace is the resolved capture provider; a disabled configuration stops
    /// the operation with FortFaceProviderNotEnabled.
    /// </summary>
    public void EnsureFortFaceEnabled()
    {
        if (!this.fortFaceConfig.Value.IsEnabled())
        {
            throw new ApiException(
                Melsano.TelreTo.Api.ErrorCodesV2.FortFaceProviderNotEnabled,
                "Fortface provider is required for this operation but is not enabled"
            );
        }
    }

    /// <summary>
    /// CheckEnabled reports a disabled FaceTec configuration by throwing. Any exception it raises
    /// is replaced with FaceTecProviderNotEnabled, so callers always see that one error code.
    /// </summary>
    public void EnsureFaceTecEnabled()
    {
        try
        {
            this.faceTecConfig.Value.CheckEnabled();
        }
        catch
        {
            throw new ApiException(
                Melsano.TelreTo.Api.ErrorCodesV2.FaceTecProviderNotEnabled,
                "FaceTec provider is required for this operation but is not enabled"
            );
        }
    }

    /// <summary>
    /// Creates and adds a new instance of <typeparamref name="TSession"/> with the passed information.
    /// </summary>
    /// <remarks>
    /// You should always save changes to DB after this call.
    /// </remarks>
    public async Task<TSession> CreateSessionAsync<TSession>(
        StartBioSessionRequest request,
        string? subjectIdentifier = null,
        FaceCaptureProviders? faceCaptureProvider = null,
        IdentificationDocumentProviders? identificationDocumentProvider = null,
        bool? matchFaceToDocument = null,
        Func<TSession, Task>? instanceInitializer = null)
        where TSession : BioSession, new()
    {
        // A request subscription must be present when a session is created; the .Value access
        // fails otherwise. NormalSubscriptionId is the id stored on the session and used for the
        // cache lookup.
        var session = requestContext.RequestSubscription!.Value;
        var subscriptionId = session.NormalSubscriptionId;
        var sub = await this.subscriptionCache.GetAsync(subscriptionId);

        // ReturnUrl and TrustedOrigin select different interaction methods, so a request carrying
        // both non-empty is rejected before anything is built. When neither is given,
        // InteractionMethod keeps the entity's default.
        if (!string.IsNullOrEmpty(request.ReturnUrl) && !string.IsNullOrEmpty(request.TrustedOrigin))
        {
            throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSessionInvalidInteractionMethodConfiguration, "You must only provide ReturnUrl or TrustedOrigin, not both.");
        }

        // Settings resolve in tiers. For example, a request without GeolocationCaptureType, on a
        // subscription whose geolocation settings set a CaptureType, uses the subscription's
        // value. If the subscription has no geolocation settings at all, the ?. yields null and
        // bioConfig decides. The BestEffort values skip the request tier.
        var bioSession = new TSession
        {
            Id = this.combProvider.Create(),
            DateCreated = timeProvider.Now,
            SubjectIdentifier = subjectIdentifier,
            MatchFaceToDocument = matchFaceToDocument,
            IdentificationDocumentProvider = identificationDocumentProvider,
            SubscriptionId = subscriptionId,
            PlatformPreference = this.ResolvePlatformPreference(sub, requested: request.PlatformPreference),

            // Geolocation settings (priority: request -> subscription -> system)
            AgentId = this.requestContext.Agent.Id,

            GeolocationSettings = new BioSessionGeolocationSettings
            {
                CaptureType = request.GeolocationCaptureType ?? sub.BioSessionGeolocationSettings?.CaptureType ?? this.bioConfig.Value.Geolocation.CaptureType,
                CapturePolicy = request.GeolocationCapturePolicy ?? sub.BioSessionGeolocationSettings?.CapturePolicy ?? this.bioConfig.Value.Geolocation.CapturePolicy,
                BestEffortMaxAttempts = sub.BioSessionGeolocationSettings?.BestEffortMaxAttempts ?? this.bioConfig.Value.Geolocation.BestEffortMaxAttempts,
                BestEffortShowInstructions = sub.BioSessionGeolocationSettings?.BestEffortShowInstructions ?? this.bioConfig.Value.Geolocation.BestEffortShowInstructions,
            }
        };

        // A ReturnUrl session later makes StartConnectionAsync open a MainRest main connection
        // instead of MainSignalR, and it is returned to the client whenever the session has ended.
        if (!string.IsNullOrEmpty(request.ReturnUrl))
        {
            bioSession.InteractionMethod = BioSessionInteractionMethods.ReturnUrl;
            bioSession.ReturnUrl = this.validateAndSanitizeReturnUrl(request.ReturnUrl, sub);
        }

        // Only the scheme and authority of the trusted origin are stored. A value with a path,
        // query or fragment is cut back to its scheme, host and port.
        if (!string.IsNullOrEmpty(request.TrustedOrigin))
        {
            bioSession.InteractionMethod = BioSessionInteractionMethods.TrustedOrigin;
            bioSession.TrustedOrigin = this.validateAndSanitizeOrigin(request.TrustedOrigin);
        }

        // Only sessions implementing IFaceLivenessSession take a face capture provider. It is
        // resolved from the request, then the subscription, then config, and whichever provider
        // results must be enabled.
        if (bioSession is IFaceLivenessSession faceLivenessSession)
        {
            faceCaptureProvider = this.ResolveFaceCaptureProvider(sub, requested: faceCaptureProvider);

            if (faceCaptureProvider is FaceCaptureProviders.FortFace)
            {
                this.EnsureFortFaceEnabled();
            }

            if (faceCaptureProvider is FaceCaptureProviders.FaceTecLiveness3d)
            {
                this.EnsureFaceTecEnabled();
            }

            // The stored liveness provider is derived from the capture provider.
            // StartConnectionAsync reports it to the client and uses it to decide whether a
            // FortFace SDK version is sent.
            faceLivenessSession.FaceLivenessProvider = faceCaptureProvider.GetLivenessProvider();
            
            // Matching a face against a FaceTec ID scan needs FaceTec liveness. For example,
            // matchFaceToDocument true with FaceTecIdScan and a resolved FortFace provider is
            // rejected. The check uses the resolved provider, so a subscription or config default
            // counts too.
            if (matchFaceToDocument == true && identificationDocumentProvider == IdentificationDocumentProviders.FaceTecIdScan && faceCaptureProvider != FaceCaptureProviders.FaceTecLiveness3d)
            {
                throw new ApiException(ErrorCodesV2.BioInvalidFaceCaptureProvider, "To use FaceTecIdScan it is mandatory to use FaceTecLiveness3d face capture provider.");
            }
        }
        else
        {
            // Session types without face liveness accept neither an explicit face capture provider
            // nor face-to-document matching; passing either throws.
            if (faceCaptureProvider is not null)
            {
                throw new InvalidOperationException();
            }

            if (matchFaceToDocument == true)
            {
                throw new ApiException(ErrorCodesV2.BioInvalidFaceCaptureProvider, "To use FaceTecIdScan it is mandatory to use FaceTecLiveness3d face capture provider.");
            }
        }

        // The type-specific initializer runs after the common fields and the interaction method
        // are set, so it can read them. It runs before the limit check and the add, so whatever it
        // sets on the session is stored with it.
        if (instanceInitializer is not null)
        {
            await instanceInitializer(bioSession);
        }

        // Limits are checked against the fully built session before it is added and saved.
        await this.bioSessionTransactionService.EnsureSessionTransactionLimitsNotReachedAsync(bioSession);
        await this.bioSessionsRepository.AddSessionAsync(bioSession);

        // Saving here means callers receive a session already in the database, whose Id can go
        // into connection tickets.
        await this.dbContext.SaveChangesAsync();
        return bioSession;
    }

    /// <summary>
    /// Adds a connection without saving. StartConnectionAsync and
    /// GetAuxiliaryConnectionSessionAsync save later, together with their other changes to the
    /// session and connection.
    /// </summary>
    private async Task<BioSessionConnection> createConnectionAsync(BioSession session, BioSessionConnectionTypes type)
    {
        var conn = new BioSessionConnection
        {
            Id = this.combProvider.Create(),
            Session = session,
            Type = type,
        };
        await this.bioSessionsRepository.AddConnectionAsync(conn);
        return conn;
    }

    /// <summary>
    /// new Uri throws on relative or malformed input, and that error becomes
    /// BioSessionInvalidTrustedOrigin with the original exception as inner. GetLeftPart(Authority)
    /// keeps the scheme and authority and drops the path, query and fragment.
    /// </summary>
    private string validateAndSanitizeOrigin(string origin)
    {
        try
        {
            return new Uri(origin).GetLeftPart(UriPartial.Authority);
        }
        catch (Exception ex)
        {
            throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSessionInvalidTrustedOrigin, $"The provided trusted origin is invalid for current request", ex);
        }
    }

    /// <summary>
    /// The stored value is the parsed Uri's string form rather than the raw input. A string that is
    /// not an absolute URI fails with BioSessionInvalidReturnUrl.
    /// </summary>
    private string validateAndSanitizeReturnUrl(string url, Subscription sub)
    {
        // checking if url is valid
        string newReturnUrl;
        Uri uri;
        try
        {
            uri = new Uri(url);
            newReturnUrl = uri.ToString();
        }
        catch (Exception ex)
        {
            throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSessionInvalidReturnUrl, $"The provided return url is invalid for current request", ex);
        }


        // If there's any whitelisted URLs for the request's subscriptions, validate that the origin
        // of the return URL URI corresponds one of the URLs to whitelist
        if (sub.BioSessionReturnUrlWhitelistedAuthorities.Count > 0)
        {
            // An empty whitelist allows any absolute URL. Otherwise the scheme-and-authority part
            // must equal a list entry as a string, so entries have to be written in the form
            // GetLeftPart produces, including the scheme and any non-default port.
            var authority = uri.GetLeftPart(UriPartial.Authority);
            if (!sub.BioSessionReturnUrlWhitelistedAuthorities.Contains(authority))
            {
                throw new ApiException(ErrorCodesV2.BioSessionReturnUrlAuthorityNotWhitelisted, $"The provided return URL authority '{authority}' is not whitelisted the subscription: {sub.Id}.");
            }
        }

        return newReturnUrl;
    }

    /// <summary>
    /// Generates a new API response object for an existing session.
    /// </summary>
    public async Task<StartBioSessionResponse> GenerateStartResponseAsync(BioSession session)
    {
        // Every call creates a fresh main-connection ticket for the same session.
        // StartConnectionAsync accepts only the first ticket redeemed, because it refuses once
        // DateStarted is set.
        return new StartBioSessionResponse
        {
            SessionUrl = await this.createSessionMainConnectionUrlAsync(session),
            SessionId = session.Id,
            SessionType = session.Type,
        };
    }

    /// <summary>
    /// Gets the required <see cref="BioSession"/> associated with the given <see cref="BioApiSession"/>.
    /// </summary>
    public async Task<BioSession> GetBioSessionAsync(BioApiSession apiSession)
    {
        return await this.bioSessionsRepository.GetRequiredByIdAsync(apiSession.SessionId);
    }

    public async Task<TSession> CompleteBioSessionAsync<TSession>(string ticket)
        where TSession : BioSession
    {
        // Complete tickets come from getConnectionStatusAsync and only for ended sessions.
        // Validating one yields the session id and subscription id it was issued for.
        var completeApiSession = this.apiSessionProvider.ValidateAndGetBioCompleteTicket(ticket);

        // Overrides the request context subscription from the one associated with the ticket
        requestContext.OverrideRequestSubscription(completeApiSession.SubscriptionId);
        
        // By checking ReadBioSubject permissions, we attempt to protect against the simplest attacks,
        // but realistically it doesn't actually matter if users access sessions by any subscription they want
        // because we validate the complete ticket's session subscription and it can only be created by the
        // system.
        await this.authorizationService.RequirePermissionAsync(this.requestContext.User, this.requestContext.RequestSubscription, Permissions.ReadBioSubject);

        // Confirms that the subscription now in the request context is the ticket's own
        // subscription before the session is read; any difference is refused with
        // ForbiddenException.
        if (completeApiSession.SubscriptionId != requestContext.RequestSubscription!.Value.NormalSubscriptionId)
        {
            throw new ForbiddenException();
        }

        var session = await this.GetRequiredBioSessionAsync<TSession>(completeApiSession.SessionId);
        // A session already marked completed refuses the ticket. Otherwise DateCompleted is set
        // and saved, and the typed session is returned to the caller.
        if (session.IsCompleted)
        {
            throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSessionTicketAlreadyUsed, "The given completeTicket has already been used and cannot be used again for security reasons");
        }

        session.DateCompleted = timeProvider.Now;
        await this.dbContext.SaveChangesAsync();

        return session;
    }

    /// <summary>
    /// Handles a heartbeat request.
    /// </summary>
    public async Task<BioSessionConnectionStatusModel> HandleConnectionStatusRequestAsync(BioApiSession apiSession)
    {
        // Each poll stamps LastHeartbeat and saves before the status is built, so the ping age
        // returned for this connection reflects this request. GetAuxiliaryConnectionSessionAsync
        // also reads this timestamp to refuse main connections silent for over a minute.
        var conn = await this.bioSessionsRepository.GetRequiredConnectionByIdAsync(apiSession.ConnectionId);
        conn.LastHeartbeat = this.timeProvider.Now;
        await this.dbContext.SaveChangesAsync();
        // An authentication waiting for its manual validation follows the verdict on the user's poll.
        var manualValidationWait = conn.Session is BioAuthenticationSession authentication
            ? await this.bioAuthenticationService.FollowManualValidationAsync(authentication)
            : null;
        // getConnectionStatusAsync leaves the manual validation wait unset, so the value computed
        // above is copied onto its result afterwards. For sessions other than authentications it
        // stays null.
        var status = await this.getConnectionStatusAsync(conn.Session, apiSession.ConnectionType);
        status.ManualValidationEstimatedWait = manualValidationWait;
        return status;
    }
    
    /// <summary>
    /// An already ended session keeps its outcome; only a live session is marked failed with the
    /// client's reason. The save runs in both cases.
    /// </summary>
    public async Task HandleSessionAbortRequestAsync(BioSession session, BioSessionAbortReasons abortReason)
    {
        if (!session.IsEnded)
        {
            this.bioSessionsRepository.SetSessionFailed(session, abortReason);
        }
        
        await this.dbContext.SaveChangesAsync();
    }
    
    /// <summary>
    /// Handles the client finishing the session protocol's main/auxiliary connections.
    /// </summary>
    public async Task<BioSessionConnectionStatusModel> HandleFinishedConnectionAsync(BioSession session, BioApiSession apiSession)
    {
        if (!session.IsEnded)
        {
            // Auxiliary connections usually finish first, so the session would fail
            // if we would fail it here
            if (apiSession.ConnectionType != BioSessionConnectionTypes.Auxiliary)
            {
                // A main connection finishing while the session is still live means the flow
                // stopped early, so the session is failed as Unexpected. The status returned next
                // then shows SessionFailed and, since the session has now ended, carries a
                // complete ticket.
                this.bioSessionsRepository.SetSessionFailed(session, BioSessionAbortReasons.Unexpected);
                await this.dbContext.SaveChangesAsync();
            }
        }

        return await this.getConnectionStatusAsync(session, apiSession.ConnectionType);
    }

    private async Task<BioSessionConnectionStatusModel> getConnectionStatusAsync(BioSession session, BioSessionConnectionTypes connType)
    {
        // A complete ticket is issued only for an ended session and a non-auxiliary requester, so
        // only the main side can finish the flow through CompleteBioSessionAsync. Each such status
        // call creates a new ticket string.
        var generateCompleteTicket = session.IsEnded && connType != BioSessionConnectionTypes.Auxiliary;

        await this.bioSessionsRepository.LoadConnectionsAsync(session);
        var mainConnection = session.Connections.FirstOrDefault(bsp => bsp.Type != BioSessionConnectionTypes.Auxiliary);
        // A session can collect several auxiliary connections, one for each ticket request that
        // found no uninitialized connection to reuse. The one with the most recent heartbeat is
        // reported, while the main connection is simply the first non-auxiliary one.
        var auxiliaryConnection = session.Connections.OrderByDescending(bsp => bsp.LastHeartbeat)
            .FirstOrDefault(bsp => bsp.Type == BioSessionConnectionTypes.Auxiliary);

        var status = new BioSessionConnectionStatusModel
        {
            CompleteTicket = generateCompleteTicket ? this.apiSessionProvider.CreateBioSessionCompleteTicket(session.Id, session.SubscriptionId).Item2 : null,
            ConnectionType = connType,
            SessionFailed = session.Failed,
            AbortReason = session.AbortReason,
            AuxiliaryProcessorLastPingAge = auxiliaryConnection?.GetPingAge(this.timeProvider),
            MainProcessorLastPingAge = mainConnection?.GetPingAge(this.timeProvider)
        };

        // Video identification sessions add their processing flags. When a FaceTec ID scan session
        // exists, they also add the outcome of its last attempt, whether that attempt succeeded or
        // not.
        if (session is VideoIdentificationSession videoIdentificationSession)
        {
            status.VideoProcessed = videoIdentificationSession.VideoProcessed;
            status.VideoQualityCheckPass = videoIdentificationSession.QualityCheckVideoId is not null;
            status.VideoQualityCheckFailure = videoIdentificationSession.QualityCheckFailure;
            status.IdScanComplete = videoIdentificationSession.IdScanComplete;

            var latestIdScanSession = await this.faceTecRepository.GetLastFaceTecIdScanSessionAsync(session, onlySuccessfull: false);
            if (latestIdScanSession is not null)
            {
                await this.faceTecRepository.LoadAllAttemptsAsync(latestIdScanSession);
                // The last element of Attempts is taken as the latest attempt; a scan session
                // without attempts adds no ID scan status.
                var latestAttempt = latestIdScanSession.Attempts.LastOrDefault();
                if (latestAttempt is not null)
                {
                    // The attempt's stored blob is read to extract OCR fields, of which only the
                    // ID number is reported. The accepted countries and passport rule come from
                    // config, not from the session.
                    var data = await this.faceTecRepository.GetAttemptBlobAsync<FaceTecV10IdScanAttemptStorageData>(latestAttempt);
                    var idScanFields = this.faceTecService.GetIdScanFields(data);
                    var idScanSessionConfig = bioConfig.Value.VideoIdentification?.FaceTecIdScan;

                    // With no decision or no validations on the attempt, an empty list is passed
                    // and Failures becomes an empty dictionary.
                    status.LastIdScanAttemptStatus = new FaceTecIdScanStatusModel
                    {
                        ExtractedIdNumber = idScanFields?.IdNumber,
                        ExpectedDocumentType = (videoIdentificationSession.ExpectedIdCaptureParams?.DocumentType).FromFaceTecOcrDefinition()?.ToString(),
                        AcceptedCountries = idScanSessionConfig?.AllowedCountries,
                        AllowAnyCountryPassport = idScanSessionConfig?.AllowAnyCountryPassport ?? false,
                        Failures = BuildIdScanFailures(latestAttempt.IdScanDecision?.Validations ?? new())
                    };
                }
            }
        }

        return status;
    }

    /// <summary>
    /// Keeps only failed steps and orders them by the sum of their improvement weights, largest
    /// first. Each step is mapped to its failure key, with its strategies ordered by weight and the
    /// redacted ones removed. Example: steps A {x:3, y:1} and B {z:5} insert B before A, with A
    /// listing x then y. ToDictionary throws if two failed steps map to the same failure.
    /// </summary>
    public static Dictionary<FaceTecIdScanFailures, List<FaceTecIdScanValidationStrategies>> BuildIdScanFailures(IEnumerable<FaceTecIdScanValidationStepResult> validations)
    {
        return validations
            .Where(step => !step.Passed)
            .OrderByDescending(step => step.PossibleImprovements.Values.Sum())
            .ToDictionary(
                step => step.Step.ToFailure(),
                step => step.PossibleImprovements
                    .OrderByDescending(i => i.Value)
                    .Select(i => i.Key)
                    .Where(strategy => !redactedIdScanImprovements.Contains(strategy))
                    .ToList());
    }

    /// <summary>
    /// Posts the geolocation for an existing session registered connection.
    /// </summary>
    public async Task PostBioSessionGeolocationAsync(BioApiSession apiSession, GeolocationCaptureRequest geolocation)
    {
        // The API session's connection id picks the connection, and each post replaces any capture
        // stored on it earlier.
        var conn = await bioSessionsRepository.GetRequiredConnectionByIdAsync(apiSession.ConnectionId);

        conn.GeolocationCapture = GeolocationCaptureValidator.ValidateAndNormalize(geolocation);

        await this.dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Creates a new stateful session.
    /// </summary>
    public async Task<BioSessionConnectionInitializationResponse> StartConnectionAsync(BioSessionConnectionInitializationRequest request)
    {
        // Validates the ticket
        var connTicket = this.apiSessionProvider.ValidateAndGetBioSessionConnectionTicket(request.Ticket);

        // Both branches assign conn and bioSession. Main tickets carry a session id and auxiliary
        // tickets carry a connection id, hence the null-forgiving reads in each branch.
        BioSessionConnection conn;
        BioSession bioSession;
        switch (connTicket.Type)
        {
            case BioSessionConnectionTicketTypes.MainConnectionTicket:
                // Main connection ticket, retrieves session if applicable and connection initialization hasn't
                // been done yet (meaning this ticket hasn't been used)
                bioSession = await this.GetRequiredBioSessionAsync(connTicket.SessionId!.Value);
                // DateStarted acts as the used marker for main tickets. The first call sets it,
                // and later calls with any main ticket of this session are refused with
                // BioSessionConnectionTicketAlreadyUsed.
                if (bioSession.DateStarted is not null)
                {
                    throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSessionConnectionTicketAlreadyUsed, "This session ticket has already been used and cannot be used again for security reasons.");
                }

                bioSession.DateStarted = this.timeProvider.Now;

                // ReturnUrl sessions get a REST main connection; trusted-origin sessions and those
                // with the default interaction get SignalR.
                conn = await this.createConnectionAsync(bioSession, bioSession.InteractionMethod == BioSessionInteractionMethods.ReturnUrl ?
                    BioSessionConnectionTypes.MainRest : BioSessionConnectionTypes.MainSignalR);
                break;
            case BioSessionConnectionTicketTypes.AuxiliaryConnectionTicket:
                // Auxiliary connection ticket, retrieves connection if applicable and connection initialization hasn't
                // been done yet (meaning this ticket hasn't been used)
                conn = await this.bioSessionsRepository.GetRequiredConnectionByIdAsync(connTicket.ConnectionId!.Value);
                // Auxiliary tickets are single-use through the connection's Initialized flag,
                // which is set further down once the checks pass.
                if (conn.Initialized)
                {
                    throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSessionConnectionTicketAlreadyUsed, "This session ticket has already been used and cannot be used again for security reasons.");
                }

                bioSession = conn.Session;
                break;
            // The two ticket types above are the only ones handled; any other throws
            // NotImplementedException.
            default:
                throw new NotImplementedException();
        }

        // If session has already ended (some statuses are always ended), just return that the session has ended
        if (bioSession.IsEnded)
        {
            // Ended sessions return here without initializing the connection or overriding the
            // request context, so the client only gets the ReturnUrl to leave through.
            return new()
            {
                SessionEnded = true,
                ReturnUrl = bioSession.ReturnUrl
            };
        }

        // Overrides current context's subscription with the subscription stored in
        // the session. This is used to determine the currently active request context such
        // as making sure that the currently authenticated user has access to the session
        this.requestContext.OverrideRequestSubscription(bioSession.SubscriptionId);

        // The agent is replaced only when the session recorded an agent at creation.
        if (bioSession.AgentId is not null)
        {
            await this.requestContext.OverrideRequestAgentAsync(bioSession.AgentId.Value);
        }

        // Verify transaction limits
        var exceeded = await this.bioSessionTransactionService.IsSessionTransactionLimitReachedAsync(bioSession);
        // Limits are checked again when the connection starts, not only at creation. When reached,
        // the session is failed with ExceededTransactionLimit, saved, and reported as ended like
        // the early return above.
        if (exceeded)
        {
            this.bioSessionsRepository.SetSessionFailed(bioSession, BioSessionAbortReasons.ExceededTransactionLimit);
            await this.dbContext.SaveChangesAsync();

            return new BioSessionConnectionInitializationResponse()
            {
                SessionEnded = true,
                ReturnUrl = bioSession.ReturnUrl,
            };
        }

        // Updates the connection information
        conn.Platform = request.Platform;
        // The first heartbeat is stamped now so the new connection starts with a fresh ping age,
        // and Initialized makes a second use of an auxiliary ticket fail.
        conn.LastHeartbeat = this.timeProvider.Now;
        conn.Initialized = true;
        conn.IPAddress = this.requestContext.RemoteIpAddress;
        await this.dbContext.SaveChangesAsync();

        // Only the encrypted session state is sent back to the client; the first tuple element is
        // discarded.
        var (_, sessionState) = this.apiSessionProvider.CreateBioApiSession(bioSession, conn);
        
        VideoIdentificationSessionSettings? videoIdentificationSettings = null;
        // Video identification needs the system-wide VideoIdentification setting enabled; its
        // settings are then passed to the client as a model.
        if (bioSession is VideoIdentificationSession)
        {
            if (!this.bioConfig.Value.VideoIdentification.Enabled)
            {
                throw new ApiException(ErrorCodesV2.BioVideoIdentificationNotEnabled, $"Video identifications not enabled for subscription: {bioSession.SubscriptionId}");
            }

            videoIdentificationSettings = this.bioConfig.Value.VideoIdentification;
        }

        var sub = await this.subscriptionCache.GetAsync(bioSession.SubscriptionId);

        // Sessions without face liveness leave faceLivenessSession null, so the liveness provider
        // and FortFace SDK version in the response are null as well.
        if (bioSession is not IFaceLivenessSession faceLivenessSession)
        {
            faceLivenessSession = null;
        }

        // Fallbacks: PlatformPreference defaults to Native, PageSettings to the config page,
        // GeolocationSettings to config. MaxQrCodeAge is half the configured QR expiration; for
        // example, a 10-minute expiration makes the client treat codes older than 5 minutes as too
        // old.
        return new()
        {
            Type = conn.Type,
            SessionType = bioSession.Type,
            TrustedOrigin = bioSession.TrustedOrigin,
            FaceLivenessProvider = faceLivenessSession?.FaceLivenessProvider,
            MatchFaceToDocument = bioSession.MatchFaceToDocument,
            IdentificationDocumentProvider = bioSession.IdentificationDocumentProvider,
            PlatformPreference = bioSession.PlatformPreference ?? BioSessionPlatformPreferences.Native,

            PingCycle = this.bioConfig.Value.ProcessorPingCycle,
            PollCycle = this.bioConfig.Value.ProcessorPollCycle,
            MaxPingAge = this.bioConfig.Value.ProcessorMaxPingAge,
            MaxQrCodeAge = this.bioConfig.Value.BioSessionQrCodeExpiration / 2,

            SessionState = sessionState,
            SessionEnded = false,
            ReturnUrl = bioSession.ReturnUrl,
            VideoIdentificationSettings = videoIdentificationSettings?.ToModel(),
            SessionId = bioSession.Id,
            SubId = sub.Id,
            Sav = sub.AssetsVersion,
            PageSettings = sub.BioSessionPageSettings ?? bioConfig.Value.SessionPage,
            LogLevel = bioConfig.Value.BioSessionProcessorLogLevel is null ? null : (int)bioConfig.Value.BioSessionProcessorLogLevel,
            FortFaceSdkVersion = faceLivenessSession?.FaceLivenessProvider == FaceLivenessProviders.FortFace ? fortFaceConfig.Value.SdkVersion : null,
            GeolocationSettings = bioSession.GeolocationSettings ?? bioConfig.Value.Geolocation
        };
    }

    /// <summary>
    /// Gets a new auxiliary connection session associated with the supplied <see cref="BioApiSession"/>
    /// </summary>
    public async Task<string> GetAuxiliaryConnectionSessionAsync(BioApiSession apiSession)
    {
        // Only a main connection may request an auxiliary ticket; an auxiliary caller gets
        // InvalidOperationException.
        if (apiSession.ConnectionType is BioSessionConnectionTypes.Auxiliary)
        {
            throw new InvalidOperationException();
        }

        var bioSession = await this.GetRequiredBioSessionAsync(apiSession.SessionId);
        var mainConnection = await this.bioSessionsRepository.GetRequiredConnectionByIdAsync(apiSession.ConnectionId);

        // If the session is active, make sure this connection has not timeout out, i.e.,
        // the user hasn't been inactive for a long time and the verification is likely dead or the user left the page
        // for another verification.
        if (!bioSession.IsEnded)
        {
            // Example: a main connection last seen 90 seconds ago on an active session gets
            // ForbiddenException. Ended sessions skip this check.
            var lastHeartbeatAgo = timeProvider.Now - mainConnection.LastHeartbeat;
            if (lastHeartbeatAgo > TimeSpan.FromMinutes(1))
            {
                throw new ForbiddenException();
            }
        }

        // Creates a auxiliary connection, or retrieves an uninitialized connection
        await this.bioSessionsRepository.LoadConnectionsAsync(bioSession);
        // An auxiliary connection that was never initialized is reused, so repeated requests
        // before any device connects do not add connections. A new ticket string is still issued
        // on every call.
        var auxiliaryConnection = bioSession.Connections.FirstOrDefault(bsp => bsp.Type == BioSessionConnectionTypes.Auxiliary && !bsp.Initialized)
                                  ?? await this.createConnectionAsync(bioSession, BioSessionConnectionTypes.Auxiliary);
        var auxiliaryTicket = this.apiSessionProvider.CreateBioSessionConnectionTicket(auxiliaryConnection.Id, BioSessionConnectionTicketTypes.AuxiliaryConnectionTicket);

        // Persists a connection created above; when one was reused, nothing new is written.
        await this.dbContext.SaveChangesAsync();
        return auxiliaryTicket;
    }

    /// <summary>
    /// Gets the QR code data for a <see cref="BioApiSession"/> using a state/ticket
    /// </summary>
    public async Task<BlobModel> GetAuxiliaryConnectionQrCodeAsync(string state, int? logLevel)
    {
        // Validates the ticket (either session ticket, or encrypted API session)
        var connTicket = this.apiSessionProvider.ValidateAndGetBioSessionConnectionTicket(state);

        BioSession bioSession;
        // Main tickets carry the session id; auxiliary tickets carry only the connection id, so
        // the session is reached through the connection.
        if (connTicket.SessionId is not null)
        {
            bioSession = await this.GetRequiredBioSessionAsync(connTicket.SessionId.Value);
        }
        else
        {
            var conn = await this.bioSessionsRepository.GetConnectionByIdAsync(connTicket.ConnectionId!.Value);
            bioSession = conn.Session;
        }

        // The QR code encodes the session URL built from the same state string, so scanning it
        // opens the session page with that ticket and the optional log level.
        return new BlobModel
        {
            Content = (await this.createSessionUrlAsync(state, bioSession.SubscriptionId, logLevel)).GenerateQRCode(),
            ContentType = "image/png"
        };
    }

    /// <summary>
    /// Creates a new bio enrollment session.
    /// </summary>
    public async Task<BioEnrollmentSession> CreateBioEnrollmentSessionAsync(StartBioEnrollmentSessionRequest request)
    {
        // Document capture turns on both FaceTecIdScan and face-to-document matching, so
        // CreateSessionAsync then requires FaceTecLiveness3d as the resolved capture provider.
        return await this.CreateSessionAsync<BioEnrollmentSession>(
            request: request,
            subjectIdentifier: request.SubjectIdentifier,
            faceCaptureProvider: request.FaceCaptureProvider,
            identificationDocumentProvider: request.CaptureIdentificationDocument ? IdentificationDocumentProviders.FaceTecIdScan : null,
            matchFaceToDocument: request.CaptureIdentificationDocument,
            instanceInitializer: session => this.bioEnrollmentService.PrepareSessionAsync(session, new BioEnrollmentSessionRequestDto
            {
                DangerousOverrideIfAlreadyEnrolled = request.DangerousOverrideIfAlreadyEnrolled,
                VerifyFaceIdentityExternally = request.VerifyFaceIdentityExternally,
            }));
    }

    /// <summary>
    /// Creates a new video identification session.
    /// </summary>
    public async Task<BioSession> CreateVideoIdentificationSessionAsync(StartVideoIdentificationSessionRequest request)
    {
        // Video identification settings come only from system configuration; the subscription id
        // is read here just for the error message.
        var subscriptionId = this.requestContext.RequestSubscription!.Value.NormalSubscriptionId;
        var settings = this.bioConfig.Value.VideoIdentification;

        // Ensure subscription has video identifications enabled
        if (settings?.Enabled != true)
        {
            throw new ApiException(ErrorCodesV2.BioVideoIdentificationNotEnabled, $"Video identifications not enabled for subscription: {subscriptionId}");
        }

        // Validate settings configuration
        EnsureVideoIdentificationSettingsAreValid(settings);

        // The capture provider is fixed to FaceTecLiveness3d. Because settings validation requires
        // document capture, these sessions always use FaceTecIdScan with matching on.
        return await this.CreateSessionAsync<VideoIdentificationSession>(
            request: request,
            subjectIdentifier: request.SubjectIdentifier,
            faceCaptureProvider: FaceCaptureProviders.FaceTecLiveness3d,
            identificationDocumentProvider: settings.CaptureIdentificationDocument ? IdentificationDocumentProviders.FaceTecIdScan : null,
            matchFaceToDocument: settings.CaptureIdentificationDocument,
            instanceInitializer: session =>
            {
                session.FramesCheckLiveness2d = settings.FramesCheckLiveness2d;
                session.FramesExpectedMatchLevel = settings.FramesExpectedMatchLevel;
                session.FramesAverageLivenessThreshold = settings.FramesAverageLivenessThreshold;
                session.FramesAverageNormalizedMatchLevelThreshold = settings.FramesAverageNormalizedMatchLevelThreshold;
                session.ExpectedIdCaptureParams = request.ExpectedIdCaptureParams;
                // A validation-skip value on the request wins over the ID scan default from
                // config.
                session.AllowIdCaptureValidationSkips = request.AllowIdCaptureValidationSkips ?? settings.FaceTecIdScan.AllowIdCaptureValidationSkips;

                return Task.CompletedTask;
            });
    }

    /// <summary>
    /// Public and static so the same rule can be applied to video identification settings outside
    /// session creation.
    /// </summary>
    public static void EnsureVideoIdentificationSettingsAreValid(VideoIdentificationSessionSettings settings)
    {
        if (!settings.CaptureIdentificationDocument)
        {
            throw new ApiException(ErrorCodesV2.BioInvalidVideoIdentificationSettingsConfiguration, "Video identification requires the identification document capture: VideoIdentification.CaptureIdentificationDocument must be true");
        }
    }

    /// <summary>
    /// Creates a new bio authentication session.
    /// </summary>
    public async Task<BioAuthenticationSession> CreateAuthenticationSessionAsync(StartBioAuthenticationSessionRequest request)
    {
        // Authentication sessions take no subject identifier or document options; the
        // authentication service prepares the session from the request's subject.
        return await this.CreateSessionAsync<BioAuthenticationSession>(
            request: request,
            faceCaptureProvider: request.FaceCaptureProvider,
            instanceInitializer: session => this.bioAuthenticationService.PrepareSessionAsync(session, request.Subject));
    }

    /// <summary>
    /// Creates a new bio identification session.
    /// </summary>
    public async Task<BioIdentificationSession> CreateIdentificationSessionAsync(StartBioIdentificationSessionRequest request)
    {
        // The identification service's PrepareSessionAsync is passed directly as the initializer
        // and runs before the limit check and insert.
        return await this.CreateSessionAsync<BioIdentificationSession>(
            request: request,
            faceCaptureProvider: request.FaceCaptureProvider,
            instanceInitializer: this.bioIdentificationService.PrepareSessionAsync);
    }

    public async Task<BioSessionResultStorageData> GetBioSessionResultDataAsync(BioSession bioSession)
    {
        // HasResultBlob gates the read, so a session without stored results fails with
        // BioSessionNoResultAvailable.
        if (!bioSession.HasResultBlob)
        {
            throw new ApiException(ErrorCodesV2.BioSessionNoResultAvailable, "Bio session result data is not available");
        }

        return await this.bioSessionsRepository.GetBioSessionResultDataAsync(bioSession);
    }

    /// <summary>
    /// Creates a new session URL.
    /// </summary>
    private async Task<string> createSessionMainConnectionUrlAsync(BioSession bioSession)
    {
        // Each generated URL embeds a new main-connection ticket for the session, with no log
        // level set.
        return await this.createSessionUrlAsync(
            this.apiSessionProvider.CreateBioSessionConnectionTicket(bioSession.Id, BioSessionConnectionTicketTypes.MainConnectionTicket),
            bioSession.SubscriptionId);
    }

    private async Task<string> createSessionUrlAsync(string ticket, Guid subscriptionId, int? logLevel = null)
    {
        var sub = await this.subscriptionCache.GetAsync(subscriptionId);
        // The subscription is fetched only to take its theme for the URL.
        return createSessionUrl(ticket, sub, logLevel);
    }

    private string createSessionUrl(string ticket, Subscription sub, int? logLevel = null)
    {
        // The language segment is the current thread's UI culture two-letter code, so the
        // request's culture decides the page language.
        var urlPath = getConnectionUrlPath(System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName, ticket, sub?.Theme, logLevel);
        // The path starts with '/', so it replaces any path on the configured site URI;
        // AbsoluteUri gives the full escaped URL.
        var uri = new Uri(this.generalConfig.Value.GetSiteUri(), urlPath);
        return uri.AbsoluteUri;
    }

    /// <summary>
    /// Gets the path for a session URL. Considers the language, session ticket, theme and log level.
    /// </summary>
    private static string getConnectionUrlPath(string langCode, string ticket, string theme, int? logLevel = null)
    {
        // Example: language "pt", ticket "a+b", log level 2 and theme "dark" give
        // "/pt/bio/session?t=a%2Bb&l=2&m=dark". The ticket is escaped, the log level is added only
        // when present, and the theme only when non-empty.
        return $"/{langCode}/bio/session?t={Uri.EscapeDataString(ticket)}{(!logLevel.HasValue ? string.Empty : $"&l={logLevel}")}{(string.IsNullOrEmpty(theme) ? string.Empty : $"&m={theme}")}";
    }

    private T castSession<T>(BioSession session)
        where T : BioSession
    {
        // TryCast decides compatibility, and a failure names both the expected and the actual type
        // in the error.
        if (!session.TryCast<T>(out var sessionCast))
            throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.BioSessionTypeMismatch,
                $"Bio session type mismatch (expected: {typeof(T).Name}, actual: {session.GetType().Name})");
        return sessionCast;
    }

    /// <summary>
    /// Loads a face reference from the its parts.
    /// </summary>
    public async Task<LoadedFaceReference> LoadFaceReferenceAndAuthorizeAsync(FaceImageReference reference)
    {
        // An inline file wins and returns with no lookup or permission check. Otherwise a subject
        // face id is tried, then a subject, and with none of them the call fails.
        if (reference.File is not null)
        {
            // If the reference contains a Image, use it directly
            return new()
            {
                Image = reference.File
            };
        }

        FaceTecFaceMap? faceMap = null;
        BioSubjectFaceImage? subjectFaceImage;

        if (reference.SubjectFaceId is not null)
        {
            // If the reference is a subject face id, retrieve and validate
            // the face. The subject face will be load from the database
            // and authorization will run
            subjectFaceImage = await this.GetRequiredFaceAsync(reference.SubjectFaceId.Value);
            
            // The face is loaded before authorization, so an unknown id reports not-found before
            // any permission error.
            await this.authorizationService.RequirePermissionAsync(this.requestContext.User, subjectFaceImage, Permissions.ReadBioSubject);
        }
        else if (reference.Subject is not null)
        {
            // If the reference is a bio subject, retrieve (with build-in authorization checks)
            // attempt to load the current face of the subject and the subject FaceTec reference.
            // If the subject current FaceTec reference contains a face map, retrieve it.
            var subject = await this.bioSubjectsService.GetRequiredBioSubjectAsync(reference.Subject);

            await this.authorizationService.RequirePermissionAsync(this.requestContext.User, subject, Permissions.ReadBioSubject);

            // A subject without a current face is rejected before anything else is loaded.
            // Otherwise its current face and latest FaceTec subject are loaded next.
            var currentFaceId = subject.CurrentFaceId;
            if (currentFaceId is null)
            {
                throw new ApiException(ErrorCodesV2.NullOrEmptyFaceReferenceSubjectMismatch, "Provided subject does not have a face recorded");
            }

            // Loads the bio subject's current face
            await this.bioSubjectsRepository.LoadCurrentFaceAsync(subject);
            // Loads the subject's latest FaceTec reference
            await this.faceTecRepository.LoadFaceTecSubjectAsync(subject);

            subjectFaceImage = subject.CurrentFace!; // It is always non null because we ensure the subject always has a face always

            var faceTecSubject = subject.FaceTecSubject;
            if (faceTecSubject is not null)
            {
                // currentFaceId is reused to hold the face map id. A face map is loaded only when
                // the FaceTec subject points to one; otherwise FaceMap and its bytes stay null.
                currentFaceId = faceTecSubject.CurrentFaceMapId;
                if (currentFaceId is not null)
                {
                    // Loads the FaceTec face map from the database
                    await this.faceTecRepository.LoadFaceMapAsync(faceTecSubject);
                    faceMap = faceTecSubject.CurrentFaceMap;
                }
            }
        }
        else
        {
            throw new ApiException(Melsano.TelreTo.Api.ErrorCodesV2.NullOrEmptyFaceReferenceSubjectMismatch,
                    "You must provide at least one face reference");
        }

        // The face image bytes are always read from storage here, while face map bytes are read
        // only when a face map was found.
        return new LoadedFaceReference
        {
            Image = await this.bioSubjectsRepository.GetFaceImageAsync(subjectFaceImage),
            SubjectFaceImage = subjectFaceImage,
            FaceMap = faceMap,
            FaceTecFaceMapBytes = faceMap is not null ? (await this.faceTecRepository.GetFaceMapBlobAsync(faceMap)).FaceMap : null
        };
    }

    /// <summary>
    /// Loads an identification document  reference from the its parts.
    /// </summary>
    public async Task<LoadedIdentificationDocumentReference> LoadedIdentificationDocumentReferenceAndAuthorizeAsync(IdentificationDocumentReference reference)
    {
        // Same order as for faces: an inline file first, then a document id, then a subject's
        // current document, and a reference with none of them fails.
        if (reference.File is not null)
        {
            // If the reference contains a File, use it directly
            return new()
            {
                File = new LoadedIdentificationDocumentPart
                {
                    Blob = reference.File
                }
            };
        }

        if (reference.IdentificationDocumentId is not null)
        {
            // If the reference is a bio document id, retrieve and validate
            // the document. The subject face will be load from the database
            // and authorization will run
            var identificationDocument = await this.GetRequiredIdentificationDocumentAsync(reference.IdentificationDocumentId.Value);
            
            await this.authorizationService.RequirePermissionAsync(this.requestContext.User, identificationDocument, Permissions.ReadBioSubject);
            // The document entity is combined with its stored data read through the documents
            // repository.
            return LoadedIdentificationDocumentReference.FromIdentificationDocument(identificationDocument, await this.bioDocumentsRepository.GetDocumentDataAsync(identificationDocument));
        }
        else if (reference.Subject is not null)
        {
            // If the reference is a bio subject, retrieve (with build-in authorization checks)
            // and ensure that the subject has a registered document
            var subject = await this.bioSubjectsService.GetRequiredBioSubjectAsync(reference.Subject);
           
            await this.authorizationService.RequirePermissionAsync(this.requestContext.User, subject, Permissions.ReadBioSubject);
            
            // The subject's current document id must be set; the document is then loaded by that
            // id through the same not-found path as a direct id.
            if (subject.CurrentIdentificationDocumentId is null)
            {
                throw new ApiException(ErrorCodesV2.NullOrEmptyIdentificationDocumentReferenceSubjectMismatch, "Provided subject does not have a registered document");
            }

            var identificationDocument =  await this.GetRequiredIdentificationDocumentAsync(subject.CurrentIdentificationDocumentId.Value);

            return LoadedIdentificationDocumentReference.FromIdentificationDocument(identificationDocument, await this.bioDocumentsRepository.GetDocumentDataAsync(identificationDocument));
        }
        else
        {
            throw new ApiException(ErrorCodesV2.NullOrEmptyIdentificationDocumentReferenceSubjectMismatch,
                    "You must provide at least one document reference");
        }
    }

    public static void EnsureImageMimeTypeSupported(string mimeType)
    {
        // Lower-casing makes the match case-insensitive. Parameters or spaces are not stripped, so
        // a value such as "image/png; x=y" is rejected.
        mimeType = mimeType.ToLower();
        if (!supportedImageContentTypes.Contains(mimeType))
        {
            var supportedTypes = string.Join(",", supportedImageContentTypes);
            throw new ApiException(ErrorCodesV2.NullOrEmptyFaceReferenceSubjectMismatch, "Unsupported FaceImage content type: " + mimeType + ", supported types: " + supportedTypes);
        }
    }

    public static void EnsureDocumentMimeTypeSupported(string mimeType, List<string> additionalTypes)
    {
        mimeType = mimeType.ToLower();
        // A new list is built on each call, so the shared static list stays unchanged. Additional
        // types are compared as given, so they match only when already lower case.
        var supportedTypes = new List<string>([..supportedImageContentTypes, ..additionalTypes]);
        if (!supportedTypes.Contains(mimeType))
        {
            var supportedTypesStr = string.Join(",", supportedTypes);
            throw new ApiException(ErrorCodesV2.NullOrEmptyIdentificationDocumentReferenceSubjectMismatch, "Unsupported document content type: " + mimeType + ": " + supportedTypesStr);
        }
    }

    /// <summary>
    /// The request value wins, then the subscription preference, then the config default, so a
    /// result is always produced.
    /// </summary>
    public FaceCaptureProviders ResolveFaceCaptureProvider(Subscription sub, FaceCaptureProviders? requested = default)
    {
        return requested ?? sub.PreferredFaceCaptureProvider ?? this.bioConfig.Value.DefaultFaceCaptureProvider;
    }

    /// <summary>
    /// Same three tiers as the capture provider: request, then subscription, then config default.
    /// </summary>
    public BioSessionPlatformPreferences ResolvePlatformPreference(Subscription sub, BioSessionPlatformPreferences? requested = default)
    {
        return requested ?? sub.BioSessionPlatformPreference ?? this.bioConfig.Value.DefaultPlatformPreference;
    }

    /// <summary>
    /// Has no request tier, and the result can be null when neither the subscription nor config
    /// names a provider.
    /// </summary>
    public static FaceIdentityVerificationProviders? ResolveFaceIdentityVerificationProvider(Subscription sub, BioConfig bioConfig)
    {
        return sub.FaceIdentityVerificationProvider ?? bioConfig.DefaultFaceIdentityVerificationProvider;
    }

    public AvailableProviders GetAvailableProviders()
    {
        // A capture provider is listed only when its configuration reports enabled; enum values
        // not named here are left out.
        var availableFaceCaptureProviders = Enum.GetValues<FaceCaptureProviders>().Where(provider => provider switch
        {
            FaceCaptureProviders.FaceTecLiveness3d => faceTecConfig.Value.IsEnabled(),
            FaceCaptureProviders.FortFace => fortFaceConfig.Value.IsEnabled(),
            _ => false,
        }).ToList();
        // Every identity verification enum value must be handled here; an unlisted value throws
        // NotImplementedException while the list is built.
        var availableFaceIdentityValidationProviders = Enum.GetValues<FaceIdentityVerificationProviders>().Where(provider => provider switch
        {
            FaceIdentityVerificationProviders.Datavalid => datavalidOptions.Value.IsEnabled(),
            FaceIdentityVerificationProviders.FortFace => fortFaceConfig.Value.IsEnabled(),
            _ => throw new NotImplementedException(),
        }).ToList();

        return new(availableFaceCaptureProviders, availableFaceIdentityValidationProviders);
    }
}
