/*
 * Provides the common pipeline for a FaceTec request, with subclasses supplying validation, replay
 * checking, the server call, storage data and the client response. ProcessRequestAsync checks
 * transaction limits and restores any earlier FaceTec session named in the client headers, along
 * with its bio session. It rejects ended or over-limit sessions, then validates, replay-checks and
 * calls the server. A processed server response is registered as a session and attempt, stored,
 * passed to the context's attempt callback, checked against the attempt limit and saved.
 * AfterSaveAsync then runs, and the session state returned to the client is recalculated.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.Spa.Engine.Authorization;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using Melsano.TelreTo.Site.Services.Bio;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors
{
    public abstract class FaceTecRequestProcessor<TContext, TServerResponse, TRequest, TResponse>
        where TContext : FaceTecRequestContext<TServerResponse, TRequest, TResponse>
        where TServerResponse : IFaceTecServerResponse
        where TResponse : FaceTecBaseResponse, new()
    {
        /// <summary>
        /// Used only to record a server error on the bio session when processing fails.
        /// </summary>
        private readonly BioSessionsRepository _bioSessionsRepository;

        protected readonly ILogger Logger;
        protected readonly ITimeProvider TimeProvider;
        protected readonly FaceTecService FaceTecService;
        protected readonly FaceTecRepository FaceTecRepository;
        protected readonly BioService BioService;
        protected readonly FaceTecServerClient FaceTecServerClient;

        public abstract TResponse GenerateClientResponse(TContext context);

        public abstract IVersionedJsonStorageData GetAttemptStorageData(TContext context);

        public abstract FaceTecSessionTypes SessionType { get; }

        public abstract Task ValidateAndPrepareContextAsync(TContext context);

        /// <summary>
        /// Returns the hash to keep with the attempt, or null; a replay is signalled by
        /// FaceTecAttemptReplayException, which ProcessRequestAsync catches.
        /// </summary>
        public abstract Task<byte[]> CheckReplayAsync(TContext context);

        public abstract Task<TServerResponse> SendRequestAsync(TContext context);

        protected FaceTecRequestProcessor(
            ILogger logger,
            ITimeProvider timeProvider,
            FaceTecService faceTecService,
            FaceTecRepository faceTecRepository,
            BioService bioService,
            BioSessionsRepository bioSessionsRepository,
            FaceTecServerClient faceTecServerClient
        )
        {
            _bioSessionsRepository = bioSessionsRepository;
            Logger = logger;
            TimeProvider = timeProvider;
            FaceTecService = faceTecService;
            FaceTecRepository = faceTecRepository;
            BioService = bioService;
            FaceTecServerClient = faceTecServerClient;
        }

        public async Task<TResponse> ProcessRequestAsync(TContext context)
        {
            // Runs before any database or server work, so a reached limit stops the request early.
            await FaceTecService.EnsurePreCallTransactionLimitsNotReachedAsync(SessionType);

            // Read up front so a replay warning can name the installation.
            var headerInstallationId = FaceTecHeaderUtil.GetInstallationId(context.ClientRequestHeaders.FaceTecUserAgent);

            // A non-null result means the client headers carry an API session of this type from an
            // earlier call; its FaceTec session and all attempts are then loaded.
            var previousSession = FaceTecService.GetAndValidateApiSession(context.ClientRequestHeaders, SessionType);
            if (previousSession != null)
            {
                context.FaceTecSession = await FaceTecRepository.GetRequiredSessionByIdAsync(previousSession.SessionId);
                await FaceTecRepository.LoadAllAttemptsAsync(context.FaceTecSession);
            }

            // The FaceTec session may already have been set on the context before this method, so
            // the bio session is loaded whenever one is present, not only for a restored one.
            if (context.FaceTecSession != null)
            {
                context.BioSession = await BioService
                    .BioSessionsRepository
                    .GetRequiredByIdAsync(context.FaceTecSession.BioSessionId);
            }

            if (context.BioSession != null)
            {
                // An ended bio session, or one that already hit its attempt limit for this session
                // type, is refused with Forbidden before any validation or server call.
                if (context.BioSession.IsEnded ||
                    await FaceTecService.CheckFaceTecAttemptLimitReachedAsync(context.BioSession, SessionType))
                {
                    throw new ForbiddenException();
                }

                await FaceTecRepository.LoadAllAttemptsAsync(context.BioSession);
            }

            // Subclass validation sees the bio session and attempts loaded above.
            await ValidateAndPrepareContextAsync(context);

            // check the replay mechanism
            byte[] replayCheckHash;
            try
            {
                replayCheckHash = await CheckReplayAsync(context);
            }
            catch (FaceTecAttemptReplayException ex)
            {
                Logger.LogWarning(
                    ex,
                    "FaceTec attempt replay detected! BioSession: {BioSessionId}, InstallationId: {InstallationId}",
                    context.BioSession?.Id,
                    headerInstallationId
                );
                // A replay returns an unprocessed error response instead of throwing, and nothing
                // is sent to the server or stored.
                return new TResponse
                {
                    WasProcessed = false,
                    Error = true
                };
            }

            // A null server response throws ApiException rather than continuing with no data.
            context.ServerResponse = await SendRequestAsync(context)
                ?? throw new ApiException(ErrorCodesV2.FaceTecUnableToParseServerResponse, "Unable to parse FaceTec response", null, null);

            // If the server did not process the scan, the client gets WasProcessed false, and no
            // session, attempt or save is made.
            if (context.ServerResponse?.WasProcessed != true)
            {
                return new TResponse
                {
                    WasProcessed = false
                };
            }

            try
            {
                // ReplayCheckSuccess is set only when the replay check produced a hash.
                if (replayCheckHash is not null)
                {
                    context.ReplayCheckSuccess = true;
                }

                // Reuses the existing FaceTec session or registers one; when the context had no
                // bio session, it is taken from the resulting session.
                context.FaceTecSession = await FaceTecService.GetOrRegisterSessionAsync(
                    context.Subscription,
                    context.FaceTecSession,
                    context.ServerResponse,
                    SessionType,
                    context.BioSession,
                    context.SubjectIdentifier,
                    context.FaceTecSubject
                );
                context.BioSession ??= context.FaceTecSession.BioSession;

                // The replay hash is stored with the attempt.
                context.FaceTecAttempt = await FaceTecService.RegisterAttemptAsync(
                    context.ServerResponse,
                    context.FaceTecSession,
                    replayCheckHash
                );
                await FaceTecService.StoreAttemptDataAsync(
                    context.FaceTecAttempt,
                    GetAttemptStorageData(context)
                );

                // Runs the context's callback after the attempt data is stored but before the
                // limit check and save.
                await context.HandleAttemptAsync(context);

                // check if the session as reached the max allowed attempts, so we send a
                // Forbidden response back to the caller instead of the regular success response
                if (!context.FaceTecSession.DateSucceeded.HasValue &&
                    await FaceTecService.CheckFaceTecAttemptLimitReachedAsync(context.BioSession, SessionType, context.FaceTecSession))
                {
                    FaceTecService.HandleAttemptLimitReached(context);
                }

                // save everything into the database
                await FaceTecRepository.DbContextSaveChangesAsync();

                // Runs only after a successful save, so subclasses can remove data that the save
                // has replaced.
                await AfterSaveAsync(context);

                RecalculateSessionState(context, previousSession);

                // return the final response
                return GenerateClientResponse(context);
            }
            catch (Exception ex)
            {
                // Any failure after the server call is recorded on the bio session when one is
                // known, then rethrown unchanged.
                if (context.BioSession != null)
                {
                    await _bioSessionsRepository.TryPersistServerErrorAsync(context.BioSession, ex);
                }
                throw;
            }
        }

        /// <summary>
        /// Keeps the client's current session state when the restored API session matches the
        /// FaceTec session; otherwise, including when there was no previous session, it creates a
        /// new API session. Example: a null previousSession with FaceTecSession.Id 42 yields a new
        /// state for session 42.
        /// </summary>
        public void RecalculateSessionState(TContext context, FaceTecApiSession previousSession)
        {
            string returnState = context.ClientRequestHeaders.SessionState;

            if (previousSession?.SessionId != context.FaceTecSession.Id)
            {
                returnState = FaceTecService.CreateApiSession(
                    context.FaceTecSession.Id,
                    context.FaceTecSession.Type
                );
            }

            context.SessionState = returnState;
        }

        /// <summary>
        /// Default does nothing; the match processor overrides it to delete the previous face map
        /// after the save.
        /// </summary>
        public virtual Task AfterSaveAsync(TContext context)
        {
            return Task.CompletedTask;
        }
    }
}
