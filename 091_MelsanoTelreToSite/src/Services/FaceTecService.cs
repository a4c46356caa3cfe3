/*
 * Serves FaceTec requests by calling the FaceTec engine or client, and records sessions, attempts,
 * raw responses and transactions. Liveness 3D and ID-scan requests share one pipeline: the
 * client's session state header is resolved into an API session, the engine is called, and only
 * for Liveness 3D on a subscription that stores session data are a FaceTecSession, a
 * FaceTecAttempt and a raw response blob recorded. Entities and transactions are only added to the
 * DbContext along the way, and a single SaveChangesAsync at the end of each recording call
 * persists them. The proxy setting in FaceTecOptions decides both where configuration comes from
 * and whether session state is resolved and issued.
 */
using Melsano.Commons.BlobStorage;
using Melsano.FaceTec.Api.Configuration;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.FaceTec.Api.SessionToken;
using Melsano.FaceTec.Client;
using Melsano.FaceTec.Engine;
using Melsano.TelreTo.Site.Authorization;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;

namespace Melsano.TelreTo.Site.Services
{
    public class FaceTecService
    {
        private readonly IOptions<FaceTecOptions> faceTecConfig;

        private readonly TransactionService transactionService;

        private readonly RequestContext requestContext;

        private readonly AppDbContext dbContext;

        private readonly BlobStorage blobStorage;

        private readonly ILogger<FaceTecService> logger;

        private readonly IFaceTecEngine faceTecEngine;

        private readonly IFaceTecClient faceTecClient;

        /// <summary>
        /// Issues the COMB GUIDs used as ids for new sessions and attempts.
        /// </summary>
        private readonly ICombProvider combProvider;

        private readonly Abstractions.ITimeProvider timeProvider;

        private readonly ApiSessionProvider apiSessionProvider;

        public FaceTecService(IOptions<FaceTecOptions> faceTecConfig, TransactionService transactionService, RequestContext requestContext, AppDbContext dbContext, BlobStorage blobStorage, ILogger<FaceTecService> logger, IFaceTecEngine faceTecEngine, IFaceTecClient faceTecClient, ICombProvider combProvider, Abstractions.ITimeProvider timeProvider, ApiSessionProvider apiSessionProvider)
        {
            this.faceTecConfig = faceTecConfig;
            this.transactionService = transactionService;
            this.requestContext = requestContext;
            this.dbContext = dbContext;
            this.blobStorage = blobStorage;
            this.logger = logger;
            this.faceTecEngine = faceTecEngine;
            this.faceTecClient = faceTecClient;
            this.combProvider = combProvider;
            this.timeProvider = timeProvider;
            this.apiSessionProvider = apiSessionProvider;
        }

        /// <summary>
        /// True when FaceTecOptions say no proxy server is used; only then is client session state
        /// resolved or a new one issued.
        /// </summary>
        private bool hasDirectServerAccess => !faceTecConfig.Value.UsingProxyServer;

        public async Task<FaceTecConfigModel> GetConfigAsync()
        {
            // Behind a proxy the configuration comes from the next server; with direct access it
            // is built from local options, including the public encryption key.
            if (!hasDirectServerAccess)
            {
                return await faceTecClient.GetConfigAsync();
            }

            return new FaceTecConfigModel()
            {
                ProductionKey = faceTecConfig.Value.ProductionKey,
                DeviceKeyIdentifier = faceTecConfig.Value.DeviceKeyIdentifier,
                PublicFaceScanEncryptionKey = faceTecConfig.Value.GetPublicFaceScanEncryptionKey()
            };
        }

        public async Task<FaceTecSessionTokenResponse> SessionTokenAsync(FaceTecApiHeaders headers)
        {
            return await faceTecClient.SessionTokenAsync(headers);
        }

        public async Task<FaceTecLiveness3dServerResponse> Liveness3dAsync(FaceTecLiveness3dRequest request, FaceTecApiHeaders clientRequestHeaders)
        {
            return await this.processRequestAsync<FaceTecLiveness3dServerResponse, FaceTecLiveness3dServerStorageData>(() => faceTecEngine.Liveness3dAsync(request, clientRequestHeaders), clientRequestHeaders, FaceTecSessionTypes.Liveness3d);
        }

        public async Task<FaceTecIdScanServerResponse> IdScanOnlyAsync(FaceTecIdScanExtendedRequest request, FaceTecApiHeaders clientRequestHeaders)
        {
            return await this.processRequestAsync<FaceTecIdScanServerResponse, FaceTecIdScanStorageData>(() => faceTecEngine.IdScanOnlyAsync(request, clientRequestHeaders), clientRequestHeaders, FaceTecSessionTypes.IdScanOnly);
        }

        /// <summary>
        /// Bypasses the session pipeline: a processed result registers a 2D liveness transaction
        /// that is saved at once, while an unprocessed one leaves the database untouched.
        /// </summary>
        public async Task<FaceTecLiveness2dResponse> Liveness2dAsync(FaceTecLiveness2dRequest request)
        {
            var response = await faceTecClient.Liveness2dAsync(request);

            if (response.WasProcessed)
            {
                transactionService.RegisterFaceTecLiveness2d();
                await dbContext.SaveChangesAsync();
            }    

            return response;
        }

        /// <summary>
        /// TResponse must be suppressable and carry typed raw data TData, which the blob write
        /// relies on; the client's API session is resolved before the engine runs.
        /// </summary>
        private async Task<TResponse> processRequestAsync<TResponse, TData>(Func<Task<TResponse>> responseGetter, FaceTecApiHeaders clientRequestHeaders, FaceTecSessionTypes sessionType)
            where TResponse : ISupressableFaceTecServerResponse<TResponse>, IFaceTecServerResponse<TData>
        {
            var apiSession = getAndValidateApiSession(clientRequestHeaders, sessionType);

            var response = await responseGetter();

            // Only Liveness3d reaches the recording branch; any other type gets a throwaway
            // session id, no attempt id and a suppressed response.
            if (shouldRegisterAttempt(sessionType))
            {
                var subscription = requestContext.RequestSubscription.Value.NormalSubscription;
                if (shouldStoreSessionData(subscription, sessionType))
                {
                    // Suppress is cleared only when the subscription keeps its sessions; otherwise
                    // the Liveness3d response is suppressed and this method fills in no session
                    // state for it.
                    response.Suppress = false;
                    // Session before attempt, because the attempt needs the session id and the
                    // blob is keyed by the attempt id.
                    var session = await getOrRegisterSessionAsync(apiSession, response, sessionType);

                    var attempt = registerAttempt(response, session);
                    await storeFaceTecSessionDataAsync(response, session, attempt, sessionType);

                    fillResponseSessionState(response, clientRequestHeaders, apiSession, session.Id, attempt.Id, sessionType);
                }
                else
                {
                    response.Suppress = true;
                }
            } 
            else
            {
                // A fresh random Guid never matches an API session id, so with direct access a new
                // session state is issued unless the response succeeded completely.
                fillResponseSessionState(response, clientRequestHeaders, apiSession, Guid.NewGuid(), null, sessionType);
                response.Suppress = true;
            }

            // One save covers the sessions, attempts, transactions and HasRawResponseBlob flag
            // added above; the blob itself is already written by this point.
            await dbContext.SaveChangesAsync();

            return response;
        }

        private static bool shouldRegisterAttempt(FaceTecSessionTypes sessionType)
        {
            // Since we can only count a Liveness3d (FaceScan) session as
            // a liveness check, we don't register IDScanOnly attempts.
            return sessionType == FaceTecSessionTypes.Liveness3d;
        }

        /// <summary>FaceTec sessions can be stored with and without showing the information to the user. StoreFaceTecSessionData determines whether the user should store and see the sessions.</summary>
        /// <param name="sub">Subscription of the session user.</param>
        /// <param name="sessionType">Session type.</param>
        private static bool shouldStoreSessionData(Subscription sub, FaceTecSessionTypes sessionType)
        {
            // IdScanOnly is never stored whatever the subscription says; every other type follows
            // the subscription's StoreFaceTecSessionData flag.
            return sessionType == FaceTecSessionTypes.IdScanOnly ? false : sub.StoreFaceTecSessionData;
        }

        private static BlobStorageFolders getStorageFolder(FaceTecSessionTypes sessionType)
        {
            // Only Liveness3d has a folder and any other type throws, which the pipeline avoids
            // because it stores data for Liveness3d alone.
            if (sessionType == FaceTecSessionTypes.Liveness3d)
            {
                return BlobStorageFolders.FaceTecLiveness3d;
            }
            else
            {
                throw new NotImplementedException();
            }
        }        

        private async Task storeFaceTecSessionDataAsync<TData>(IFaceTecServerResponse<TData> serverResponse, FaceTecSession session, FaceTecAttempt attempt, FaceTecSessionTypes sessionType)
        {
            // Missing raw data is only logged, so the attempt stays registered with
            // HasRawResponseBlob left false.
            if (serverResponse.Data == null)
            {
                logger.LogWarning("Expected to have raw FaceTec server response but the next server in the pipeline did not return it (sessionId: {FaceTecSessionId}, attemptId: {FaceTecAttemptId})",
                    session.Id, attempt.Id);
                return;
            }
            if (attempt?.Id == null)
            {
                throw new ArgumentNullException(nameof(attempt));
            }
            // The blob name is the attempt id and its bytes are the engine's serialization of the
            // whole response in the client's response encoding, so each blob matches one
            // FaceTecAttempt row.
            await blobStorage.PutAsync(getStorageFolder(sessionType), attempt.Id, FaceTecClientConstants.ResponseEncoding.GetBytes(faceTecEngine.Serialize(serverResponse)));
            // Tracked change only; the caller's SaveChangesAsync persists it.
            attempt.HasRawResponseBlob = true;
        }

        /// <summary>
        /// ParentId links the attempt to FaceTec's own ids: the response's attempt id when present,
        /// else the SessionID in its additional session data, and null when neither exists. The
        /// attempt is only added to the context, not saved.
        /// </summary>
        private FaceTecAttempt registerAttempt(IFaceTecServerResponse serverResponse, FaceTecSession session)
        {
            var attempt = new FaceTecAttempt
            {
                Id = combProvider.Create(),
                ParentId = serverResponse.AttemptId?.ToString() ?? serverResponse.AdditionalSessionData?.SessionID,
                Date = timeProvider.Now,
                SessionId = session.Id,
                Success = serverResponse.Success,
            };
            dbContext.FaceTecAttempts.Add(attempt);
            return attempt;
        }

        private async Task<FaceTecSession> getOrRegisterSessionAsync(FaceTecApiSession apiSession, IFaceTecServerResponse serverResponse, FaceTecSessionTypes sessionType)
        {
            FaceTecSession session = null;
            bool registerNewSession = true;
            // With a resolved API session the stored session must exist, or this throws, and it is
            // reused only while the installation id matches. Example: stored InstallationId A and
            // response InstallationID B start a new session; a response without additional data
            // compares A with null and also starts one.
            if (apiSession != null)
            {
                session = await dbContext.FaceTecSessions.Where(fts => fts.Id == apiSession.SessionId).FirstOrDefaultAsync() ?? 
                    throw new Exception($"No FaceTec session was found with Id {apiSession.SessionId}");
                registerNewSession = session.InstallationId != serverResponse.AdditionalSessionData?.InstallationID;
            }
            else if (serverResponse.SessionId != null)
            {
                // Without an API session a session is reused by FaceTec's own session id, scoped
                // to the request's subscription so a match from another subscription is not picked
                // up.
                session = await dbContext.FaceTecSessions.Where(fts =>
                    fts.SubscriptionId == requestContext.RequestSubscription.Value.NormalSubscriptionId &&
                    fts.ParentId == serverResponse.SessionId.Value).FirstOrDefaultAsync();
                registerNewSession = session == null;
            }
            // With neither an API session nor a FaceTec session id, a new session is always
            // created.
            if (registerNewSession)
            {
                // Every new session registers a transaction first; a null transaction leaves
                // TransactionId null.
                var transaction = transactionService.RegisterFaceTecSession(sessionType);
                session = new FaceTecSession()
                {
                    Id = combProvider.Create(),
                    ParentId = serverResponse.SessionId,
                    DateStarted = timeProvider.Now,
                    SubscriptionId = requestContext.RequestSubscription.Value.NormalSubscriptionId,
                    Type = sessionType,
                    TransactionId = transaction?.Id,
                    AppId = serverResponse.AdditionalSessionData?.AppID,
                    InstallationId = serverResponse.AdditionalSessionData?.InstallationID,
                    ClientIpAddress = serverResponse.AdditionalSessionData?.IpAddress,
                    DeviceSdkVersion = serverResponse.AdditionalSessionData?.DeviceSDKVersion,
                    CoreServerSdkVersion = serverResponse.ServerInfo?.CoreServerSDKVersion,
                    CustomServerSdkVersion = serverResponse.ServerInfo?.CustomOrStandardServerSDKVersion,
                };
                dbContext.FaceTecSessions.Add(session);
            }
            return session;
        }

        private FaceTecApiSession getAndValidateApiSession(FaceTecApiHeaders clientRequestHeaders, FaceTecSessionTypes sessionType)
        {
            // Behind a proxy, or with no state header, there is no API session, so
            // getOrRegisterSessionAsync falls back to FaceTec's session id.
            if (!hasDirectServerAccess || string.IsNullOrEmpty(clientRequestHeaders?.SessionState))
            {
                return null;
            }
            else
            {
                return apiSessionProvider.ValidateAndGetFaceTecApiSession(clientRequestHeaders.SessionState, sessionType);
            }
        }

        private void fillResponseSessionState(IFaceTecServerResponse response, FaceTecApiHeaders clientHeaders, FaceTecApiSession apiSession, Guid sessionId, Guid? attemptId, FaceTecSessionTypes sessionType)
        {
            // State returned by the engine wins; otherwise the client's own state is echoed back.
            string responseSessionState = response.SessionState ?? clientHeaders.SessionState;

            // When the session has not yet completely succeeded we need to 
            // (re)build the FaceTec session state so that the client can give it back upon a next request, e.g., a circular sequence repetition
            if (!response.HasSucceededCompletely())
            {
                // A new state is issued only when the session id differs from what the client's
                // state held, including when there was none. Example: a first attempt with no
                // header gets session X and a state for X; a retry sending that state resolves to
                // X again and keeps the existing state.
                if ((apiSession?.SessionId != sessionId) && hasDirectServerAccess)
                {
                    (_, responseSessionState) = apiSessionProvider.CreateFaceTecApiSession(sessionId, sessionType);
                }
            }

            // Must run after getOrRegisterSessionAsync and registerAttempt, which read the
            // engine's SessionId and AttemptId from this same response before they are replaced
            // here with local ids.
            response.SessionState = responseSessionState;
            response.SessionId = sessionId;
            response.AttemptId = attemptId;
        }
    }
}
