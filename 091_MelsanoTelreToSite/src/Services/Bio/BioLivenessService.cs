/*
 * Runs a liveness biometric session for the shared session base class. Face captures come from
 * FortFace or, through a lazily created FaceTec 3D liveness processor, from FaceTec, and document
 * scans go to the document capture service. FinishSessionAsync reloads the last face and any
 * document, marks the session succeeded or failed, stores a result blob unless the session is
 * implicit from FaceTec, and saves the shared AppDbContext. A successful FaceTec capture on an
 * implicit session finishes that session from the processor callback without saving. Sensitive
 * data summaries read the stored result data when ResultBlobVersion is above zero, and otherwise
 * rebuild links from the provider's last captured face.
 */
using Melsano.Abstractions;
using Melsano.FaceTec.Api.IdScan;
using Melsano.FaceTec.Api.Liveness;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FaceTec.Processors;
using Melsano.TelreTo.Site.Services.FortFace;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Linq;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Classes.Bio.Storage;

namespace Melsano.TelreTo.Site.Services.Bio {
	public class BioLivenessService : SpecializedBioSessionServiceBase<BioLivenessSession, BioLivenessSessionModel> {

		private readonly ITimeProvider _timeProvider;
		private readonly ILogger<BioLivenessService> _logger;
		private readonly FaceTecService _faceTecService;
		private readonly FortFaceService _fortFaceService;
		private readonly BioSessionsRepository _repo;
		private readonly BioIdentificationDocumentCaptureService _idcpService;
		/// <summary>
		/// Lazy, so the FaceTec 3D processor is built only when a FaceTec capture is processed.
		/// </summary>
		private readonly Lazy<FaceTecLiveness3dProcessor> _liveness3dProcessor;
		private readonly RequestContext _requestContext;
		private readonly SubscriptionCache _subscriptionCache;
		private readonly ScopedModelConverter _scopedModelConverter;
		private readonly BioSensitiveDataService _bioSensitiveDataService;
		private readonly AppDbContext _dbContext;

		public BioLivenessService(ITimeProvider timeProvider, ILogger<BioLivenessService> logger, FaceTecService faceTecService, FortFaceService fortFaceService, BioSessionsRepository bioSessionsRepository, BioIdentificationDocumentCaptureService bioIdcpService, Lazy<FaceTecLiveness3dProcessor> liveness3dProcessor, RequestContext requestContext, SubscriptionCache subscriptionCache, ScopedModelConverter scopedModelConverter, BioSensitiveDataService bioSensitiveDataService, AppDbContext dbContext) {

			_timeProvider = timeProvider;
			_logger = logger;
			_faceTecService = faceTecService;
			_fortFaceService = fortFaceService;
			_repo = bioSessionsRepository;
			_idcpService = bioIdcpService;
			_liveness3dProcessor = liveness3dProcessor;
			_requestContext = requestContext;
			_subscriptionCache = subscriptionCache;
			_scopedModelConverter = scopedModelConverter;
			_bioSensitiveDataService = bioSensitiveDataService;
			_dbContext = dbContext;
		}

		/// <summary>
		/// Decides the outcome in a fixed order: a missing face image fails first, then a missing
		/// document when a document provider is set, then an earlier failure, and otherwise the
		/// session succeeds. Each failure uses ??=, so a reason recorded earlier is kept; for
		/// example, a session that already has a Failure and no face keeps that reason instead of
		/// NoLastFace.
		/// </summary>
		protected override async Task FinishSessionAsync(BioLivenessSession session, Boolean saveChanges = true) {

			// Both loads ask for cloned images; the face load throws NotImplementedException for
			// any provider other than FaceTec or FortFace.
			LoadedFaceReference loadedFace = await LoadLastCapturedFaceFromSessionAsync(session);
			LoadedIdentificationDocumentReference? loadedDocument = await _idcpService.LoadCapturedDocumentFromSessionAsync(session, returnClonedImage: true);

			// A null face reference and a face without an image both fail here, so the later
			// branches only run when an image exists.
			if (loadedFace?.Image == null) {
				_repo.SetSessionFailed(session);
				session.Failure ??= BioLivenessFailures.NoLastFace;
			} else if(session.IdentificationDocumentProvider != null && loadedDocument == null) {
				_repo.SetSessionFailed(session);
				session.Failure ??= BioLivenessFailures.NoDocument;
			} else if (session.Failed) {
				session.Failure ??= BioLivenessFailures.Unspecified;
			} else {

				// set the session as succeeded in the database
				_repo.SetSessionSucceeded(session);

				// no need to save it to disk if everything comes from a FaceTec session
				if ((loadedFace != null || loadedDocument != null) && !session.ImplicitFromFaceTecSession) {
					// Writes the loaded face and, if there is one, the document into the session's
					// result blob through the repository.
					await _repo.StoreSessionResultBlobAsync(session, loadedFace, loadedDocument);
				}
			}

			// Passing false leaves the changes pending in the shared context for a later save, as
			// the FaceTec success callback does.
			if (saveChanges) {
				// save the changes occurred on the biometric session to the database
				await _dbContext.SaveChangesAsync();
			}
		}

		/// <summary>
		/// Chooses the service by FaceLivenessProvider and asks for a cloned image prepared for
		/// sensitive data; any other provider reaches the NotImplementedException.
		/// </summary>
		public async Task<LoadedFaceReference> LoadLastCapturedFaceFromSessionAsync<T>(T session) where T: BioSession, IFaceLivenessSession {

			// can come from either FaceTec or FortFace

			if (session.FaceLivenessProvider == FaceLivenessProviders.FaceTec)
				return await _faceTecService.LoadLastCapturedFaceAsync(session, returnClonedImage: true, forSensitiveData: true);
			if (session.FaceLivenessProvider == FaceLivenessProviders.FortFace)
				return await _fortFaceService.LoadLastCapturedFaceAsync(session, returnClonedImage: true, forSensitiveData: true);

			// you forgot to handle a case?
			throw new NotImplementedException();
		}

		/// <summary>
		/// Hands the FortFace request for this session to FortFaceService and returns its response
		/// unchanged.
		/// </summary>
		protected override async Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioLivenessSession session, FortFaceSdkLivenessRequest request) {

			// process everything in the service
			FortFaceSdkLivenessResponse res = await _fortFaceService.ProcessFaceLivenessSessionRequestAsync(session, request);

			return res;
		}

		/// <summary>
		/// Resolves the session's subscription from the cache and forwards to the public overload,
		/// passing proxy as false to header building.
		/// </summary>
		protected override async Task<FaceTecLiveness3dResponse> ProcessFaceTecCaptureAsync(BioLivenessSession session, FaceTecLiveness3dRequest request) {
			var sub = await _subscriptionCache.GetAsync(session.SubscriptionId);
			return await ProcessFaceTecCaptureAsync(sub, session, request, false);
		}

		/// <summary>
		/// The session argument may be null. The incoming request is copied into a new one that
		/// holds only the face scan and the two audit trail images, so its other fields are not
		/// forwarded. The processor receives the subscription, the headers from the request context
		/// and a callback that it runs with the server response.
		/// </summary>
		public async Task<FaceTecLiveness3dResponse> ProcessFaceTecCaptureAsync(Subscription sub, BioLivenessSession nullableLivenessSession, FaceTecLiveness3dRequest request, bool proxy) {

			FaceTecLiveness3dRequest fttxrequest = new FaceTecLiveness3dRequest {
				AuditTrailImage = request.AuditTrailImage,
				FaceScan = request.FaceScan,
				LowQualityAuditTrailImage = request.LowQualityAuditTrailImage
			};

			// process everything in the service
			FaceTecLiveness3dResponse res = await _liveness3dProcessor.Value.ProcessRequestAsync(new FaceTecRequestContext<FaceTecServerLiveness3dResponse, FaceTecLiveness3dRequest, FaceTecLiveness3dResponse>(
				sub,
				fttxrequest,
				_requestContext.GetFaceTecApiHeaders(proxy),
				nullableLivenessSession,
				async (context) => {

					// Only a successful server response stamps the FaceTec session's success time.
					if (context.ServerResponse.Success) {

						context.FaceTecSession.DateSucceeded = _timeProvider.Now;

						// The == true test is false both for a null bio session and for one not
						// flagged implicit, so only a flagged session is finished here, and with
						// saveChanges false.
						if (context.BioSession?.ImplicitFromFaceTecSession == true) {
							await FinishSessionAsync(context.GetRequiredBioSession(), false);
						}
					}
				}
			));

			return res;
		}

		/// <summary>
		/// Document scans for this session go straight to the document capture service.
		/// </summary>
		protected override Task<FaceTecIdScanClientResponse> ProcessFaceTecIdScanAsync(BioLivenessSession session, FaceTecIdScanOnlyRequest request) {

			// process everything in the service
			return _idcpService.ProcessFaceTecIdScanAsync(session, request);
		}

		/// <summary>
		/// The converter builds the model, and the callback adds the liveness provider and the
		/// document capture fields before it is returned.
		/// </summary>
		protected override async Task<BioLivenessSessionModel> ToModelAsync(BioLivenessSession session) {

			var model = await _scopedModelConverter.ToModelAsync<BioLivenessSessionModel>(session, model => {
				InitializeLivenessSessionModel(session, model);
				_idcpService.InitializeIdentificationDocumentCaptureSessionModel(session, model);
			});

			return model;
		}

		/// <summary>
		/// Copies only the liveness provider; the generic form lets any pair of liveness session
		/// and model share it.
		/// </summary>
		public void InitializeLivenessSessionModel<TSession, TModel>(TSession session, TModel model) where TSession : IFaceLivenessSession where TModel : IFaceLivenessSessionModel {
			model.FaceLivenessProvider = session.FaceLivenessProvider;
		}

		/// <summary>
		/// Builds a ticket naming where the last face came from, a FaceTec attempt or a FortFace
		/// session, and turns it into an image URL. No captured face, an unhandled provider or any
		/// exception gives null, and exceptions are logged rather than thrown.
		/// </summary>
		public async Task<BioSensitiveFaceDataModel?> GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync<T>(T session) where T : BioSession, IFaceLivenessSession {

			BioSensitiveDataTicket? sensitiveDataTicket = null;

			try {

				if (session.FaceLivenessProvider == FaceLivenessProviders.FaceTec) {

					// Loads without cloning because only the origin attempt's ID is read, not the
					// image.
					LoadedFaceReference? lastFace = await _faceTecService.LoadLastCapturedFaceAsync(session, returnClonedImage: false, forSensitiveData: false);

					// if it's null, no face was captured, so just return null
					if (lastFace?.OriginFaceTecAttempt?.Id == null)
						sensitiveDataTicket = null;
					else {
						sensitiveDataTicket = new BioSensitiveDataTicket {
							SourceId = lastFace.OriginFaceTecAttempt.Id,
							SourceType = BioSensitiveDataSources.FaceTecAttempt,
							Type = BioSensitiveDataTypes.CapturedFaceImage
						};
					}

				} else if (session.FaceLivenessProvider == FaceLivenessProviders.FortFace) {
					// Same as the FaceTec branch, but the source is the FortFace session that
					// produced the face.
					LoadedFaceReference? lastFace = await _fortFaceService.LoadLastCapturedFaceAsync(session, returnClonedImage: false, forSensitiveData: false);

					// if it's null, no face was captured, so just return null
					if (lastFace?.OriginFortFaceSession?.Id == null)
						sensitiveDataTicket = null;
					else {
						sensitiveDataTicket = new BioSensitiveDataTicket {
							SourceId = lastFace.OriginFortFaceSession.Id,
							SourceType = BioSensitiveDataSources.FortFaceSession,
							Type = BioSensitiveDataTypes.CapturedFaceImage
						};
					}
				} else {
					// check if you handled something wrong

					throw new NotImplementedException();
				}

			} catch (Exception ex) {
				// After logging, the ticket is still null, so the caller gets a null face model
				// instead of an exception.
				_logger.LogError(ex, "An error occurred on GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync for BioSession: {BioSessionId}", session.Id);
			}

			// generate a URL out of the storage ID
			BioSensitiveFaceDataModel? model;
			// Only a ticket produces a model; without one, the face part of the summary stays
			// null.
			if (sensitiveDataTicket != null)
				model = new BioSensitiveFaceDataModel {
					// provide a URL
					ImageUrl = _bioSensitiveDataService.GetUrlFromTicket(sensitiveDataTicket)
				};
			else
				model = null;

			return model;
		}
		/// <summary>
		/// A ResultBlobVersion above zero means face and document data are read from the stored
		/// result data; otherwise they are rebuilt from the provider records of the session.
		/// </summary>
		protected override async Task<BioSessionSensitiveDataSummaryModel> GetSessionSensitiveDataSummaryAsync(BioLivenessSession session) {

			// if it's already using the new storage format, then use it
			if(session.ResultBlobVersion > 0) {

				// Face is always set to a model in this branch, unlike the fallback. Document is
				// null when the session has no document provider, and is otherwise taken from the
				// loaded result data.
				var model = new BioSessionSensitiveDataSummaryModel {
					Face = new BioSensitiveFaceDataModel {
						ImageUrl = _bioSensitiveDataService.GetUrlFromResultData(session, BioSensitiveDataTypes.CapturedFaceImage)
					},

					// check if there's any document captured in this session
					Document = session.IdentificationDocumentProvider == null ? null : _idcpService.GetSessionSensitiveDataFromResult(session, await _repo.GetBioSessionResultDataAsync(session))
				};

				return model;
			} else {

				// otherwise load the data out of the bio session

				BioSessionSensitiveDataSummaryModel model = new BioSessionSensitiveDataSummaryModel {
					Face = await GetLastCapturedFaceSensitiveDataFromLivenessSessionAsync(session),

					// check if there's any document captured in this session
					Document = await _idcpService.GetCapturedDocumentSensitiveDataFromSessionAsync(session)
				};

				// Either part may be null here: Face when no ticket could be built, and Document
				// as the capture service returns it.
				return model;
			}
		}
	}
}
