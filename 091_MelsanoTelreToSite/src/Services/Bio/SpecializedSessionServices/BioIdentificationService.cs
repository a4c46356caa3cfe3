/*
 * Runs biometric face identifications and records each outcome on a BioIdentificationSession.
 * Every entry point first checks that identifications are enabled on the server and for the
 * subscription. A face can arrive three ways: an uploaded image in IdentifyAsync, a FortFace SDK
 * capture, or a successful FaceTec 3D liveness attempt. Each path feeds the private identifyAsync,
 * which may run a 2D liveness check, searches the FaceTec ABIS and stores either the best match or
 * a failure. The session entity is tracked by the shared AppDbContext. Each caller saves its
 * changes, and the status methods turn the stored session into polling and result models.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Identifications;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BioIdentificationSessionModel = Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.BioIdentificationSessionModel;

namespace Melsano.TelreTo.Site.Services.Bio.SpecializedSessionServices
{
    /// <summary>
    /// Specializes the base session service for identification sessions. The base class calls the
    /// protected overrides, while controllers and other services call the public methods.
    /// </summary>
    public class BioIdentificationService : SpecializedBioSessionServiceBase<BioIdentificationSession, BioIdentificationSessionModel>
    {
        private ICombProvider combProvider { get; }
        private ITimeProvider timeProvider { get; }
        private IOptions<BioConfig> bioConfig { get; }
        /// <summary>
        /// Every save in this class goes through this context. identifyAsync never saves, so the
        /// changes it makes to a session persist only when its caller saves.
        /// </summary>
        private AppDbContext dbContext { get; }
        private BioSessionsRepository bioSessionsRepository { get; }
        private FaceTecService faceTecService { get; }
        private FaceTecAbisService faceTecAbisService { get; }
        private SubscriptionCache subscriptionCache { get; }
        private FortFaceService fortFaceService { get; }
        private RequestContext requestContext { get; }
        private ScopedModelConverter scopedModelConverter { get; }
        private BioLivenessService bioLivenessService { get; }
        private BioSensitiveDataService bioSensitiveDataService { get; }
        private BioSessionTransactionService bioSessionTransactionService { get; }

        public BioIdentificationService(ICombProvider combProvider, ITimeProvider timeProvider, IOptions<BioConfig> bioConfig, AppDbContext dbContext, BioSessionsRepository bioSessionsRepository, FaceTecService faceTecService, FaceTecAbisService faceTecAbisService, SubscriptionCache subscriptionCache, FortFaceService fortFaceService, RequestContext requestContext, ScopedModelConverter scopedModelConverter, BioLivenessService bioLivenessService, BioSensitiveDataService bioSensitiveDataService, BioSessionTransactionService bioSessionTransactionService)
        {
            this.combProvider = combProvider;
            this.timeProvider = timeProvider;
            this.bioConfig = bioConfig;
            this.dbContext = dbContext;
            this.bioSessionsRepository = bioSessionsRepository;
            this.faceTecService = faceTecService;
            this.faceTecAbisService = faceTecAbisService;
            this.subscriptionCache = subscriptionCache;
            this.fortFaceService = fortFaceService;
            this.requestContext = requestContext;
            this.scopedModelConverter = scopedModelConverter;
            this.bioLivenessService = bioLivenessService;
            this.bioSensitiveDataService = bioSensitiveDataService;
            this.bioSessionTransactionService = bioSessionTransactionService;
        }

        /// <summary>
        /// Closes a session without overwriting earlier results, because both assignments use ??=.
        /// A session that failed with NotFound or SpoofingDetected keeps that failure; only a
        /// session with no failure recorded falls back to InsufficientLiveness. A second call keeps
        /// the first DateEnded. Pass saveChanges false to leave the save to the caller.
        /// </summary>
        protected async override Task FinishSessionAsync(BioIdentificationSession identification, bool saveChanges = true)
        {
            if (!identification.Success)
            {
                identification.Failure ??= BioIdentificationFailures.InsufficientLiveness;
            }

            identification.DateEnded ??= timeProvider.Now;

            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Only checks enablement: it throws ApiException if identifications are off, and otherwise
        /// does nothing.
        /// </summary>
        public async Task PrepareSessionAsync(BioIdentificationSession session)
        {
            ensureIdentificationsEnabled(await subscriptionCache.GetAsync(session.SubscriptionId));
        }

        /// <summary>
        /// Handles a synchronous identification from an uploaded image. It validates the
        /// subscription and enablement, then checks transaction limits before the session is added,
        /// so a rejected request stores nothing. It stores the session with its face blob and
        /// saves, then runs the search. If the search throws, the error is persisted on the session
        /// and rethrown, and FinishSessionAsync is skipped. Otherwise FinishSessionAsync stamps the
        /// end date and saves a second time.
        /// </summary>
        public async Task<BioIdentificationSession> IdentifyAsync(BioIdentificationRequest request)
        {
            requestContext.EnsureNormalSubscriptionSpecified();
            var subId = requestContext.RequestSubscriptionDbId.Value;
            ensureIdentificationsEnabled(await subscriptionCache.GetAsync(subId));

            // The Id comes from the COMB provider. UserAgent marks this session as created
            // directly from an uploaded image, and GetSessionSensitiveDataSummaryAsync relies on
            // that marker.
            var identification = new BioIdentificationSession
            {
                Id = combProvider.Create(),
                InteractionMethod = BioSessionInteractionMethods.UserAgent,
                PlatformPreference = BioSessionPlatformPreferences.NotApplicable,
                DateCreated = timeProvider.Now,
                DateStarted = timeProvider.Now,
                SubscriptionId = subId,
                AgentId = requestContext.Agent.Id
            };

            await bioSessionTransactionService.EnsureSessionTransactionLimitsNotReachedAsync(identification);

            await bioSessionsRepository.AddSessionAsync(identification);
            await bioSessionsRepository.StoreDataBlobV1Async(identification, BioSessionDataBlobTypes.LastCapturedFace, request.FaceImage.Content, request.FaceImage.ContentType);

            // Saved before the search so that the session and its captured face are already stored
            // if the search throws.
            await dbContext.SaveChangesAsync();

            try
            {
                await identifyAsync(identification, new LoadedFaceReference { Image = request.FaceImage });
            }
            catch (Exception exc)
            {
                await bioSessionsRepository.TryPersistServerErrorAsync(identification, exc);
                throw;
            }

            await FinishSessionAsync(identification);

            return identification;
        }

        /// <summary>
        /// Runs FortFace liveness and asks for the captured photo back. Identification runs only
        /// when a face was captured. If identification fails, the SDK response is turned into a
        /// failure so the client sees the session as failed. Changes are saved whether or not a
        /// face was captured.
        /// </summary>
        protected async override Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioIdentificationSession identification, FortFaceSdkLivenessRequest request)
        {
            var result = await fortFaceService.ProcessSdkLivenessAsync(identification, request, returnCapturedPhoto: true);
            var response = result.Response;
            if (result.CapturedFace is not null)
            {
                await identifyAsync(identification, result.CapturedFace);
                if (identification.Failed)
                {
                    response.Success = false;
                    response.BioSessionFailed = true;
                }
            }

            await dbContext.SaveChangesAsync();

            return response;
        }

        /// <summary>
        /// Only FaceTecV10 sessions are accepted. The next step is always a 3D liveness start,
        /// because identification needs no further FaceTec action before the search.
        /// </summary>
        protected override Task<FaceTecV10SdkActions> GetNextLiveness3dSdkActionAsync(BioIdentificationSession identification)
        {
            if (identification.FaceLivenessProvider != Api.FaceLivenessProviders.FaceTecV10)
            {
                throw new InvalidOperationException();
            }
            return Task.FromResult(FaceTecV10SdkActions.Start3DLiveness);
        }

        /// <summary>
        /// Identification adds nothing to the FaceTec 3D liveness request.
        /// </summary>
        protected override Task PrepareFaceTecLiveness3dRequestAsync(BioIdentificationSession identification, FaceTecSessionRequestProcessor context)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only a successful liveness attempt leads to a search. It uses the face that the liveness
        /// flow last stored on the session, and a failed attempt leaves the session unchanged here.
        /// </summary>
        protected async override Task HandleFaceTecLiveness3dResultAsync(BioIdentificationSession identification, FaceTecSessionRequestProcessor context)
        {
            if (context.AttemptStorageData.Success)
            {
                var capturedFace = await bioLivenessService.LoadLastCapturedFaceFromSessionAsync(identification);
                await identifyAsync(identification, capturedFace);
            }
        }

        /// <summary>
        /// Sets either a failure, through the repository, or the match fields plus Success = true.
        /// It never sets both, and it does not save.
        /// </summary>
        private async Task identifyAsync(BioIdentificationSession identification, LoadedFaceReference face)
        {
            // Only TelreToLivenessSdk sessions get this extra 2D check before the search.
            if (identification.FaceLivenessProvider == Api.FaceLivenessProviders.TelreToLivenessSdk)
            {
                // compute the liveness 2d and make sure the face is not a picture from picture
                if (!await faceTecService.CheckLiveness2dAsync(face.Image))
                {
                    // Returns early, so a face judged to be a spoof is never searched in the ABIS.
                    setSessionFailed(identification, BioIdentificationFailures.SpoofingDetected);
                    return;
                }
            }

            // search for the face in the ABIS
            var sub = await subscriptionCache.GetAsync(identification.SubscriptionId);
            var matches = await faceTecAbisService.SearchAsync(sub, identification, face);
            // The highest MatchLevel wins. For example, matches with levels 3, 7 and 5 give the
            // one at 7. An empty result list gives null, which becomes a NotFound failure.
            var bestMatch = matches.OrderByDescending(match => match.MatchLevel).FirstOrDefault();
            if (bestMatch is null)
            {
                setSessionFailed(identification, BioIdentificationFailures.NotFound);
                return;
            }

            identification.BestMatch = bestMatch;
            identification.MatchLevel = bestMatch.MatchLevel;
            identification.IdentifiedSubjectId = bestMatch.Record.BioSubjectId;
            // If the match record's BioSubject is not loaded, SubjectIdentifier stays null even
            // though IdentifiedSubjectId is set.
            identification.SubjectIdentifier = bestMatch.Record.BioSubject?.Identifier;
            identification.Success = true;
        }

        private void setSessionFailed(BioIdentificationSession session, BioIdentificationFailures failure)
        {
            bioSessionsRepository.SetSessionFailed(session, identificationFailure: failure);
        }

        /// <summary>
        /// Fills the shared liveness fields first, then copies the identification-specific results
        /// onto the model.
        /// </summary>
        protected async override Task<BioIdentificationSessionModel> ToModelAsync(BioIdentificationSession session) => await scopedModelConverter.ToModelAsync<BioIdentificationSessionModel>(session, async model =>
        {
            bioLivenessService.InitializeLivenessSessionModel(session, model);
            model.Failure = session.Failure;
            model.IdentifiedSubjectId = session.IdentifiedSubjectId;
            model.SubjectIdentifier = session.SubjectIdentifier;
        });

        /// <summary>
        /// For UserAgent sessions, the face lives directly on the session as a LastCapturedFace
        /// blob of version 1 or higher; if no such blob exists, Face is null. For every other
        /// interaction method, the face is taken from the liveness data.
        /// </summary>
        protected async override Task<BioSessionSensitiveDataModel> GetSessionSensitiveDataSummaryAsync(BioIdentificationSession session)
        {
            if (session.InteractionMethod == BioSessionInteractionMethods.UserAgent)
            {
                await bioSessionsRepository.LoadDatablobsAsync(session);
                var faceBlob = session.DataBlobs.FirstOrDefault(d => d.Type == BioSessionDataBlobTypes.LastCapturedFace && d.Version >= 1);
                return new BioSessionSensitiveDataModel
                {
                    Face = faceBlob is not null
                        ? new BioSensitiveFaceDataModel
                        {
                            ImageUrl = bioSensitiveDataService.GetUrlFromDataBlob(faceBlob)
                        }
                        : null
                };
            }
            else
            {
                return new BioSessionSensitiveDataModel
                {
                    Face = await bioLivenessService.GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session)
                };
            }
        }

        /// <summary>
        /// While the session is running, returns a poll URL and the configured poll interval. Once
        /// it has ended, returns the full response. The Failure field repeats the
        /// InsufficientLiveness fallback used by FinishSessionAsync. Result is filled only on
        /// success, and dereferences IdentifiedSubjectId with .Value, which throws if the success
        /// path left it null.
        /// </summary>
        public BioIdentificationStatusModel GetIdentificationStatus(BioIdentificationSession identification)
        {
            if (!identification.IsEnded)
            {
                return new BioIdentificationStatusModel
                {
                    IdentificationId = identification.Id,
                    QueryUrl = getSessionStatusQueryUrl(identification),
                    QueryAfter = bioConfig.Value.DefaultDeferrableOperationPollInterval
                };
            }
            return new BioIdentificationStatusModel
            {
                IdentificationId = identification.Id,
                Completed = true,
                Response = new BioIdentificationResponse
                {
                    IdentificationId = identification.Id,
                    Failure = identification.Failed ? identification.Failure ?? BioIdentificationFailures.InsufficientLiveness : null,
                    Result = identification.Success
                        ? new BioIdentificationResult
                        {
                            IdentifiedSubjectId = identification.IdentifiedSubjectId!.Value,
                            IdentifiedSubjectIdentifier = identification.SubjectIdentifier
                        }
                        : null
                }
            };
        }

        /// <summary>
        /// Only Identification sessions have a poll URL; any other type throws
        /// NotSupportedException.
        /// </summary>
        private string getSessionStatusQueryUrl(BioIdentificationSession session)
        {
            return session.Type switch
            {
                BioSessionTypes.Identification => $"/api/bio/identifications/{session.Id}/status",
                _ => throw new NotSupportedException()
            };
        }

        public BioIdentificationSessionStatusModel GetIdentificationSessionStatus(BioIdentificationSession session)
        {
            // The session route's status of an identification, unlike GetIdentificationStatus (the
            // identifications API's).
            if (session.Type != BioSessionTypes.Identification)
            {
                throw new ApiException(ErrorCodesV2.Unsupported, $"Identification session expected", null, null);
            }

            // Fields are copied as stored, so unlike GetIdentificationStatus, Failure has no
            // InsufficientLiveness fallback. Success comes from SuccessIfEnded.
            return new BioIdentificationSessionStatusModel
            {
                SessionId = session.Id,
                Success = session.SuccessIfEnded,
                Failure = session.Failure,
                IdentifiedSubjectId = session.IdentifiedSubjectId,
                IdentifiedSubjectIdentifier = session.SubjectIdentifier,
                ResultDataAvailable = session.HasResultBlob
            };
        }

        /// <summary>
        /// Identification sessions have no result report; this override always throws.
        /// </summary>
        protected override Task GenerateResultReportAsync(BioIdentificationSession session, Stream outStream, bool forceRegeneration)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Searches the ABIS on behalf of any kind of session after the same enablement check.
        /// Subjects come back in the order SearchAsync returns them, not sorted by match level. The
        /// ! operator only silences the null warning, so a missing BioSubject would come back as a
        /// null element.
        /// </summary>
        public async Task<List<BioSubject>> IdentifySubjectsAsync(BioSession session, LoadedFaceReference face)
        {
            var sub = await subscriptionCache.GetAsync(session.SubscriptionId);
            ensureIdentificationsEnabled(sub);
            var matches = await faceTecAbisService.SearchAsync(sub, session, face);
            return matches.ConvertAll(match => match.Record.BioSubject!);
        }

        /// <summary>
        /// Adds the face to the ABIS for the session's subscription once the enablement check
        /// passes, and returns the records created by FaceTecAbisService.
        /// </summary>
        public async Task<List<FaceTecAbisRecord>> EnrollAsync(BioSession session, LoadedFaceReference face)
        {
            var sub = await subscriptionCache.GetAsync(session.SubscriptionId);
            ensureIdentificationsEnabled(sub);
            return await faceTecAbisService.EnrollAsync(sub, session, face);
        }

        /// <summary>
        /// Checks the server switch before the subscription, so each condition throws the same
        /// error code with its own message. The message for the subscription case includes the
        /// subscription id.
        /// </summary>
        private void ensureIdentificationsEnabled(Subscription sub)
        {
            if (!bioConfig.Value.Identification.Enabled)
            {
                throw new ApiException(ErrorCodesV2.BioIdentificationsNotEnabled, $"Biometric identifications are not enabled on this server.", null, null);
            }

            if (!AreIdentificationsEnabledForSubscription(sub))
            {
                throw new ApiException(ErrorCodesV2.BioIdentificationsNotEnabled, $"Biometric identifications are not enabled for Subscription: {sub.Id}", null, null);
            }
        }

        /// <summary>
        /// Repeats the server-wide check so that callers outside ensureIdentificationsEnabled get a
        /// correct answer on their own.
        /// </summary>
        public bool AreIdentificationsEnabledForSubscription(Subscription sub)
        {
            if (!bioConfig.Value.Identification.Enabled)
            {
                return false;
            }

            // A value set on the subscription overrides the configured default. For example, false
            // with a default of true gives false, while null with a default of true gives true.
            return sub.BioIdentificationsEnabled ?? bioConfig.Value.Identification.DefaultEnabledOnSubscriptions;
        }
    }
}
