/*
 * Runs FortFace face-liveness attempts for a biometric session in two steps. Starting an attempt
 * performs a server handshake, stores the provider token in protected form and saves a new
 * FortFaceSession; processing then takes the latest open attempt, unprotects its token, forwards
 * the client SDK payload, stores the returned data in blob storage and derives success from
 * liveness, occlusion and an image hash check. The start step must come first, because processing
 * needs the provider session token and start time that the handshake writes. Results are saved
 * before being passed to BioService for the session-level outcome.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Classes.FortFace.Storage;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RT.Comb;
using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FortFace {
	public class FortFaceBioService {

		private IOptions<FortFaceConfig> config;
		private ILogger<FortFaceBioService> logger;
		private ICombProvider combProvider;
		private BioSessionsRepository bioSessionsRepository;
		private FortFaceRepository fortFaceRepository;
		private FortFaceClient fortFaceClient;
        private BioDataStorage storageService;
        private BioService bioService;
        private ITimeProvider timeProvider;
        /// <summary>
        /// Lazy, so the protector is built on first use; handshake and processing use the same
        /// purpose, so a token protected at start can be unprotected later.
        /// </summary>
        private readonly Lazy<IDataProtector> dataProtector;

        public FortFaceBioService(IOptions<FortFaceConfig> config, ILogger<FortFaceBioService> logger, ICombProvider combProvider, BioSessionsRepository bioSessionsRepository, FortFaceRepository fortFaceRepository, FortFaceClient fortFaceClient, BioDataStorage bioDataStorage, BioService bioService, ITimeProvider timeProvider, IDataProtectionProvider dataProtectionProvider) {
			this.config = config;
			this.logger = logger;
			this.combProvider = combProvider;
			this.bioSessionsRepository = bioSessionsRepository;
			this.fortFaceRepository = fortFaceRepository;
			this.fortFaceClient = fortFaceClient;
            this.storageService = bioDataStorage;
            this.bioService = bioService;
			this.timeProvider = timeProvider;
            this.dataProtector = new Lazy<IDataProtector>(() => dataProtectionProvider.CreateProtector(DataProtectionPurposes.FortFaceTokenProvider));
		}

		/// <summary>
		/// Starts a FortFace session using the given BioApiSession.
		/// If the bio session can already have a FortFace session, throws an exception.
		/// </summary>
		public async Task<FortFaceStartSessionResponse> StartSessionAsync(BioApiSession bioApiSession, string deviceRequestInfo) {
			// Loads the tracked BioSession first; only FaceLiveness sessions are supported, any
			// other type throws NotImplementedException.
			BioSession bioSession = await this.bioSessionsRepository.GetRequiredByIdAsync(bioApiSession.SessionId);
            
            switch (bioApiSession.SessionType) {
                case Api.BioSessionTypes.FaceLiveness:
                    return await this.startSdkLivenessSessionAsync(bioSession, deviceRequestInfo);
                default:
					throw new NotImplementedException();
			}
		}

        public async Task<FortFaceSdkLivenessResponse> ProcessSdkLivenessAsync(BioApiSession bioApiSession, FortFaceSdkLivenessRequest request) {
            // Rejects sessions that are not configured to use FortFace for liveness.
            if (bioApiSession.FaceLivenessProvider != Api.FaceLivenessProviders.FortFace) {
                throw new InvalidOperationException();
            }

            BioSession bioSession = await this.bioSessionsRepository.GetRequiredByIdAsync(bioApiSession.SessionId);

            var attemptSessions = this.bioService.GetFortFaceLivenessSessions(bioSession);

            // Once any attempt has succeeded, no further payloads are accepted for this bio
            // session.
            if (attemptSessions.Any(fs => fs.Success)) {
                throw new InvalidOperationException();
            }

            // Attempt to find the latest started session related to this session
            FortFaceSession? fortFaceSession = attemptSessions
                .OrderByDescending(session => session.DateStarted)
                .FirstOrDefault();
            // Only the most recently started attempt can be processed, and only once: it must
            // exist, its bio session must not be ended, and DateCompleted must still be empty.
            if (fortFaceSession == null || fortFaceSession.BioSession.IsEnded || fortFaceSession.DateCompleted != null) {
                throw new InvalidOperationException();
            }
            // Assign bioSession so we're working with the same context
            fortFaceSession.BioSession = bioSession;

			FortFaceServerSdkLivenessResponse? response = null;
			FortFaceSdkLivenessStorageData? documentData = null;

			try {
				// Reverses the Protect call made during the handshake, recovering the provider
				// token that never leaves the server.
				string tokenContent = this.dataProtector.Value.Unprotect(fortFaceSession.ProtectedSessionToken);
				// Our session Id goes as the external transaction id, matching the handshake
				// request, and ReturnPhoto asks for the Photo block that the occlusion and
				// liveness checks read.
				response = await this.fortFaceClient.SdkLivenessAsync(tokenContent, new FortFaceServerSdkLivenessRequest() {
					Data = request.Data,
					ExternalTransactionId = fortFaceSession.Id.ToString(),
					ExternalUserId = bioSession.SubjectIdentifier,
					ImgData = request.ImgData,
					Key = request.Key,
					ReturnPhoto = true
				});
			} catch (FortFaceApiException ex) when (ex.ResponseStatusCode == HttpStatusCode.Forbidden) {
				// This usually means that the user is attempting to pass a SPOOF, so we gracefully handle it.
				this.logger.LogWarning(EventIds.FortFaceForbidden, ex, "FortFace responded session {FortFaceSessionId} with forbidden (this usually indicates an attempt to spoof the camera feed), response body: {ResponseBody}", fortFaceSession.Id, ex.ResponseBody);
                // A 403 leaves response null, so the attempt completes as unsuccessful with no
                // stored data; other exceptions propagate and nothing is saved.
                fortFaceSession.Forbidden = true;
			}

			// Blob data is written only when FortFace answered; otherwise documentData stays null
			// and is handed on as null.
			if (response is not null) {
                documentData = new FortFaceSdkLivenessStorageData {
                    Api = response.Api,
                    ImageData = string.IsNullOrEmpty(response.ImageData) ? null : Convert.FromBase64String(response.ImageData),
                    ImageHash = response.Hash,
                    Photo = response.Photo,
					Sdk = response.Sdk,
				};
				await this.storeSessionDataAsync(fortFaceSession, documentData);
			}

            // Calculate success
			bool faceOcclusionDetected = response?.Photo?.FaceOcclusion?.Occlusion == true;
			// Liveness counts only if FortFace says so and image data was actually returned.
			bool livenessPassed = response?.Photo?.Liveness?.Value == true && !string.IsNullOrEmpty(response.ImageData);
            // FortFace doesn't accept images that only have the head or top of the head, so we don't check for ImageIncomplete

            if (livenessPassed) {
                // Validate integrity of ImageData.
                byte[] hash = HashImageData(response!.ImageData!);
				// The hash is taken over the Base64 text, not the decoded bytes, and compared in
				// fixed time; a mismatch or different length turns a passed liveness into a
				// failure.
				if (!CryptographicOperations.FixedTimeEquals(hash, response.Hash)) {
                    logger.LogWarning("Hash mismatch");
                    livenessPassed = false;
                }
			}

            fortFaceSession.FaceOcclusionDetected = faceOcclusionDetected;
            // Occlusion overrides everything: liveness true with matching hash and no occlusion
            // gives true, while the same with occlusion gives false.
            fortFaceSession.Success = !faceOcclusionDetected && livenessPassed;
            // Setting the completion date closes the attempt, so a repeated call fails the
            // open-attempt check above.
            fortFaceSession.DateCompleted = timeProvider.Now;

            // Persists the outcome before BioService acts on it.
            await this.fortFaceRepository.SaveChangesAsync();

            await this.bioService.HandleFortFaceSessionAsync(fortFaceSession, documentData);

			// FaceOcclusion is null unless occlusion was detected; a detection without a reason is
			// reported as Object.
			return new FortFaceSdkLivenessResponse() {
				Success = fortFaceSession.Success,
				FaceOcclusion = !faceOcclusionDetected ? null : response!.Photo!.FaceOcclusion.Reason ?? FortFaceFaceOcclusionReasons.Object
			};
		}

		private async Task<FortFaceStartSessionResponse> startSdkLivenessSessionAsync(BioSession bioSession, string deviceRequestInfo) {
			// Same provider guard as processing, applied to the bio session itself.
			if (bioSession.FaceLivenessProvider != Api.FaceLivenessProviders.FortFace) {
				throw new InvalidOperationException();
			}

			var fortFaceSessions = this.bioService.GetFortFaceLivenessSessions(bioSession);

			// More than ten existing attempts ends the bio session instead of throwing: with ten
			// attempts an eleventh may start, with eleven the session is failed.
			if (fortFaceSessions.Count > 10) {
				await this.bioService.HandleAttemptLimitReachedAsync(bioSession);
				return new FortFaceStartSessionResponse { BioSessionFailed = true };
			}

			// In Face Liveness, users should only be able to start a single session
			if (fortFaceSessions.Any(fs => fs.Success)) {
                throw new InvalidOperationException();
            }

            // The comb Guid becomes the session Id, the external transaction id and the blob name
            // for its stored data.
            FortFaceSession session = new FortFaceSession {
                Id = this.combProvider.Create(),
                Context = FortFaceContexts.Sdk,
                Action = FortFaceActions.Liveness,
                BioSessionId = bioSession.Id,
                BioSession = bioSession,
            };

            string handshakeSessionKey;
            // Any non-ApiException from the handshake is wrapped as FeatureNotAvailable;
            // ApiExceptions, such as an invalid handshake response, pass through unchanged.
            try {
                handshakeSessionKey = await this.handshakeAsync(session, deviceRequestInfo);
            }
            catch (Exception ex) when (ex is not ApiException) {
                throw new ApiException(Api.ErrorCodesV2.FeatureNotAvailable, "Error while processing handshake", ex);
            }

            // Reached only after a successful handshake, so a failed handshake adds nothing to the
            // repository or to the bio session's collection.
            await this.fortFaceRepository.AddAsync(session);
            bioSession.FortFaceSessions.Add(session);
            await this.fortFaceRepository.SaveChangesAsync();

            // The client gets the provider session id and key; the token stays server-side.
            return new FortFaceStartSessionResponse() {
                SessionId = session.ProviderSessionId!,
                SessionKey = handshakeSessionKey,
            };
        }

        /// <summary>
        /// Starts a FortFace session via a server handshake call
        /// </summary>
        private async Task<string> handshakeAsync(FortFaceSession session, string deviceRequestInfo) {
            // Uses the configured account and gallery, and the local session Id as the external
            // transaction id.
            FortFaceServerHandshakeResponse? handshakeResponse = await this.fortFaceClient.SdkHandshakeAsync(new FortFaceServerHandshakeRequest() {
                Action = session.Action,
                AccountName = this.config.Value.AccountName,
                GalleryId = this.config.Value.GalleryId,
                DeviceRequestInfo = deviceRequestInfo,
                ExternalTransactionId = session.Id.ToString(),
            });

            // All three of token, session id and key are required; any missing one aborts the
            // start.
            if (handshakeResponse is null ||
                string.IsNullOrEmpty(handshakeResponse.SessionToken) ||
                string.IsNullOrEmpty(handshakeResponse.SessionId) ||
                string.IsNullOrEmpty(handshakeResponse.SessionKey)) {
                throw new ApiException(Api.ErrorCodesV2.FeatureNotAvailable, "Invalid server handshake response.");
            }

            session.ProviderSessionId = handshakeResponse.SessionId;
            // The token is stored only in protected form and recovered in ProcessSdkLivenessAsync.
            session.ProtectedSessionToken = this.dataProtector.Value.Protect(handshakeResponse.SessionToken);
            // DateStarted is what processing sorts on to find the latest attempt.
            session.DateStarted = this.timeProvider.Now;

            return handshakeResponse.SessionKey;
        }

        private async Task storeSessionDataAsync<T>(FortFaceSession session, T data) where T : IVersionedJsonStorageData {
            // Written to the FortFaceSessions folder under the session Id.
            await this.storageService.PutAsJsonAsync<T>(BlobStorageFolders.FortFaceSessions, session.Id, data);
            // Records which data version was stored so the blob can be read with the matching
            // shape.
            session.JsonStorageBlobVersion = data.GetVersion();
        }

        /// <summary>
        /// Calculates the hash based on the Base64 encoded string.
        /// </summary>
        public static byte[] HashImageData(string data) {
            using SHA256 fortFaceHasher = Util.CreateFortFaceHasher();
            // Hashes the UTF-8 bytes of the Base64 text, so the result differs from hashing the
            // decoded image; this is the form compared against FortFace's hash.
            var dataBytes = Encoding.UTF8.GetBytes(data);
            return fortFaceHasher.ComputeHash(dataBytes);
        }

		/// <summary>
		/// Calculates the hash based on the binary of the image.
		/// </summary>
		public static byte[] HashImageData(byte[] data) {
			using SHA256 fortFaceHasher = Util.CreateFortFaceHasher();
			// Hashes raw image bytes directly, unlike the string overload.
			return fortFaceHasher.ComputeHash(data);
		}
	}
}
