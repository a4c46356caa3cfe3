/*
 * Runs the identity-document capture step of a bio session. It sends FaceTec ID-scan requests to
 * one of two processors: a plain ID-scan processor, or a 3D-to-2D face-match processor when the
 * session's MatchFaceToDocument flag is true. It then maps the server reply to a client response.
 * When a scan ends completely and successfully, a success callback stamps the FaceTec session. For
 * sessions that are implicit from FaceTec, that callback also finishes the bio session without
 * saving. Sensitive-data links come either from the stored result blob or from tickets built from
 * the FaceTec attempts behind each document part.
 */
using System;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.FaceTec.Api.Audit;
using Melsano.FaceTec.Api.IdScan;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;
using Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard.SensitiveData;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.Match;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FortFace;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.FaceTec;
using Melsano.TelreTo.Site.Services.FaceTec.Processors;

namespace Melsano.TelreTo.Site.Services.Bio;

public class BioIdentificationDocumentCaptureService : SpecializedBioSessionServiceBase<BioIdentificationDocumentCaptureSession, BioIdentificationDocumentCaptureSessionModel> {

	private ITimeProvider timeProvider;
	private AppDbContext dbContext;
	private BioSessionsRepository bioSessionsRepository;
	/// <summary>
	/// Lazy defers building a processor until its Value is read, and each request reads only one of
	/// the two.
	/// </summary>
	private Lazy<FaceTecIdScanOnlyProcessor> idScanOnlyProcessor;
	private Lazy<FaceTecMatch3d2dIdScanProcessor> match3d2dIdScanProcessor;
	private RequestContext requestContext;
	private SubscriptionCache subscriptionCache;
	private ScopedModelConverter scopedModelConverter;
	private BioSensitiveDataService bioSensitiveDataService;
	private FaceTecService faceTecService;

	public BioIdentificationDocumentCaptureService(
		ITimeProvider timeProvider, 
		AppDbContext dbContext, 
		BioSessionsRepository bioSessionsRepository, 
		Lazy<FaceTecIdScanOnlyProcessor> idScanOnlyProcessor, 
		Lazy<FaceTecMatch3d2dIdScanProcessor> match3d2dIdScanProcessor, 
		RequestContext requestContext, 
		SubscriptionCache subscriptionCache, 
		ScopedModelConverter scopedModelConverter, 
		BioSensitiveDataService bioSensitiveDataService, 
		FaceTecService faceTecService) {

		this.timeProvider = timeProvider;
		this.dbContext = dbContext;
		this.bioSessionsRepository = bioSessionsRepository;
		this.idScanOnlyProcessor = idScanOnlyProcessor;
		this.match3d2dIdScanProcessor = match3d2dIdScanProcessor;
		this.requestContext = requestContext;
		this.subscriptionCache = subscriptionCache;
		this.scopedModelConverter = scopedModelConverter;
		this.bioSensitiveDataService = bioSensitiveDataService;
		this.faceTecService = faceTecService;
	}

	/// <summary>
	/// Only a successfully captured document counts, so a session with no provider or no successful
	/// capture is marked failed. The result blob is written only for sessions that are not implicit
	/// from FaceTec. With saveChanges false, the state changes stay tracked in dbContext for a
	/// later save, which is how the success callbacks call it.
	/// </summary>
	protected override async Task FinishSessionAsync(BioIdentificationDocumentCaptureSession session, bool saveChanges = true) {
		if (await LoadCapturedDocumentFromSessionAsync(session, onlySuccessfull: true) is { } loadedDocument) {
			if (!session.ImplicitFromFaceTecSession) {
				await bioSessionsRepository.StoreSessionResultBlobAsync(session, shoeboxSessionResult: null, loadedDocument);
			}
			bioSessionsRepository.SetSessionSucceeded(session);
		}
		else {
			bioSessionsRepository.SetSessionFailed(session);
		}

		if (saveChanges) {
			await dbContext.SaveChangesAsync();
		}
	}
	/// <summary>
	/// A session with no provider gives null. FaceTec is the only provider handled, and any other
	/// value throws NotImplementedException. onlySuccessfull is passed through so callers can also
	/// load documents from failed attempts.
	/// </summary>
	public async Task<LoadedIdentificationDocumentReference?> LoadCapturedDocumentFromSessionAsync(BioSession session, bool onlySuccessfull = true)
	{
		if (!session.IdentificationDocumentProvider.HasValue)
		{
			return null;
		}

		switch (session.IdentificationDocumentProvider)
		{

			case IdentificationDocumentProviders.FaceTec:
				return await faceTecService.LoadCapturedDocumentAsync(session, onlySuccessfull);
			default:
				throw new NotImplementedException();
		}
	}

	/// <summary>
	/// proxy only selects which FaceTec API headers are sent. The bio session may be null here, so
	/// the callback compares ImplicitFromFaceTecSession with true instead of reading it directly. A
	/// null session therefore skips finishing.
	/// </summary>
	public Task<FaceTecIdScanOnlyResponse> ProcessFaceTecIdScanOnlyAsync(Subscription sub, BioSession? nullableBioSession, FaceTecIdScanOnlyRequest request, bool proxy) {
		return idScanOnlyProcessor.Value.ProcessRequestAsync(new FaceTecRequestContext<FaceTecServerIdScanOnlyResponse, FaceTecIdScanOnlyRequest, FaceTecIdScanOnlyResponse>(sub, request, requestContext.GetFaceTecApiHeaders(proxy), nullableBioSession, async (context) => {
			// onSuccess
			if (context.ServerResponse.Success && context.ServerResponse.IsCompletelyDone) {
				context.FaceTecSession.DateSucceeded = timeProvider.Now;
				if (context.BioSession?.ImplicitFromFaceTecSession == true) {
					await FinishSessionAsync(context.GetRequiredBioSession(), saveChanges: false);
				}
			}
		}));
	}

	protected override Task<FaceTecIdScanClientResponse> ProcessFaceTecIdScanAsync(BioIdentificationDocumentCaptureSession session, FaceTecIdScanOnlyRequest request) {
			return ProcessFaceTecIdScanAsync<BioIdentificationDocumentCaptureSession>(session, request);
		
	}

	/// <summary>
	/// Throws InvalidOperationException unless the session uses the FaceTec provider.
	/// </summary>
	public async Task<FaceTecIdScanClientResponse> ProcessFaceTecIdScanAsync<T>(T session, FaceTecIdScanOnlyRequest request) where T: BioSession {
		if (session.IdentificationDocumentProvider != IdentificationDocumentProviders.FaceTec) {
			throw new InvalidOperationException();
		}

		var sub = await subscriptionCache.GetAsync(session.SubscriptionId)!;
		// A null or false MatchFaceToDocument takes the ID-scan-only path, and only true selects
		// the match processor. The match request copies just the IdScan field from the client
		// request. Both paths send headers without proxy.
		FaceTecIdScanBaseResponse serverResponse = session.MatchFaceToDocument == true
			? await match3d2dIdScanProcessor.Value.ProcessRequestAsync(new FaceTecRequestContext<FaceTecServerMatch3d2dIdScanResponse, FaceTecMatch3d2dIdScanRequest, FaceTecMatch3d2dIdScanResponse>(sub, new () {
				IdScan = request.IdScan,
			}, requestContext.GetFaceTecApiHeaders(proxy: false), session, onSuccessAsync))
			: await ProcessFaceTecIdScanOnlyAsync(sub, session, request, false)
		;

		// This mirrors the ID-scan-only callback. It reads BioSession without a null check because
		// the context is built from the non-null session passed in above.
		async Task onSuccessAsync(FaceTecRequestContext<FaceTecServerMatch3d2dIdScanResponse, FaceTecMatch3d2dIdScanRequest, FaceTecMatch3d2dIdScanResponse> context) {
			if (context.ServerResponse.Success && context.ServerResponse.IsCompletelyDone) {
				context.FaceTecSession.DateSucceeded = timeProvider.Now;
				if (context.BioSession.ImplicitFromFaceTecSession) {
					await FinishSessionAsync(context.GetRequiredBioSession(), saveChanges: false);
				}
			}
		}

		// Both processors return a FaceTecIdScanBaseResponse, so one field-by-field mapping serves
		// either path.
		return new FaceTecIdScanClientResponse {
			AttemptId = serverResponse.AttemptId,
			Error = serverResponse.Error,
			IsCompletelyDone = serverResponse.IsCompletelyDone,
			ScanResultBlob = serverResponse.ScanResultBlob,
			SessionId = serverResponse.SessionId,
			SessionState = serverResponse.SessionState,
			SessionFailed = serverResponse.SessionFailed,
			Success = serverResponse.Success,
			WasProcessed = serverResponse.WasProcessed,
		};
	}

	/// <summary>
	/// This session type captures only identity documents, so liveness capture through FortFace is
	/// rejected.
	/// </summary>
	protected override Task<FortFaceSdkLivenessResponse> ProcessFortFaceCaptureAsync(BioIdentificationDocumentCaptureSession session, FortFaceSdkLivenessRequest request) {
		throw new NotSupportedException();
	}

	/// <summary>
	/// FaceTec liveness capture is rejected for the same reason. Only the ID-scan override is
	/// served.
	/// </summary>
	protected override Task<Melsano.FaceTec.Api.Liveness.FaceTecLiveness3dResponse> ProcessFaceTecCaptureAsync(BioIdentificationDocumentCaptureSession session, Melsano.FaceTec.Api.Liveness.FaceTecLiveness3dRequest request) {
		throw new NotSupportedException();
	}

	protected override async Task<BioIdentificationDocumentCaptureSessionModel> ToModelAsync(BioIdentificationDocumentCaptureSession session)
	{
		// The callback fills the provider and match-flag fields on the model the converter builds.
		return await scopedModelConverter.ToModelAsync<BioIdentificationDocumentCaptureSessionModel>(session, model => this.InitializeIdentificationDocumentCaptureSessionModel(session, model));
	}

	/// <summary>
	/// The method is generic so any session and any model implementing the document-capture model
	/// interface can share this copy of the two fields.
	/// </summary>
	public void InitializeIdentificationDocumentCaptureSessionModel<TSession,TModel>(TSession session, TModel model) 
		where TSession : BioSession 
		where TModel : IBioIdentificationDocumentCaptureSessionModel
	{
		model.IdentificationDocumentProvider = session.IdentificationDocumentProvider;
		model.MatchFaceToDocument = session.MatchFaceToDocument;
	}

	public async Task<BioSensitiveIdentificationDocumentDataModel?> GetCapturedDocumentSensitiveDataFromSessionAsync(BioSession session) {
		// onlySuccessfull is false here, so images from failed or unfinished attempts still get
		// links. Null is returned only when no document loads at all.
		if (await LoadCapturedDocumentFromSessionAsync(session, onlySuccessfull: false) is not { }  loadedDocument) {
			return null;
		}

		return new BioSensitiveIdentificationDocumentDataModel {
			FrontImageUrl = getDocumentSensitiveDataPartUrl(loadedDocument.Front, BioSensitiveDataTypes.CapturedDocumentFrontImage),
			BackImageUrl = getDocumentSensitiveDataPartUrl(loadedDocument.Back, BioSensitiveDataTypes.CapturedDocumentBackImage),
			FaceCropImageUrl = getDocumentSensitiveDataPartUrl(loadedDocument.FaceCrop, BioSensitiveDataTypes.CapturedDocumentFaceCropImage),
			FileUrl = getDocumentSensitiveDataPartUrl(loadedDocument.File, BioSensitiveDataTypes.CapturedDocumentFile),
		};
	}

	/// <summary>
	/// A part without a ticket gets a null URL, so each of the four fields can be null
	/// independently.
	/// </summary>
	string? getDocumentSensitiveDataPartUrl(LoadedIdentificationDocumentPart? part, BioSensitiveDataTypes type) => 
		getDocumentSensitiveDataPartTicket(part, type) is { } ticket
		? bioSensitiveDataService.GetUrlFromTicket(ticket)
		: null
		;

	/// <summary>
	/// A ticket is built only when the part exists and names the FaceTec attempt it came from. The
	/// attempt id becomes the ticket's source id.
	/// </summary>
	BioSensitiveDataTicket? getDocumentSensitiveDataPartTicket(LoadedIdentificationDocumentPart? part, BioSensitiveDataTypes type) => 
		part != null && part.OriginFaceTecAttempt?.Id is not null
		? new BioSensitiveDataTicket {
				SourceId = part.OriginFaceTecAttempt.Id,
				SourceType = BioSensitiveDataSources.FaceTecAttempt,
				Type = type,
			}
		: null
		;

	/// <summary>
	/// A positive ResultBlobVersion means a result blob has been stored. For example, version 1
	/// reads the links from the stored result, while version 0 builds them from the live FaceTec
	/// attempts.
	/// </summary>
	protected override async Task<BioSessionSensitiveDataSummaryModel> GetSessionSensitiveDataSummaryAsync(BioIdentificationDocumentCaptureSession session)
	{
		return new BioSessionSensitiveDataSummaryModel
		{
			Document = session.ResultBlobVersion > 0
			? GetSessionSensitiveDataFromResult(session, await bioSessionsRepository.GetBioSessionResultDataAsync(session))
			: await GetCapturedDocumentSensitiveDataFromSessionAsync(session)
		};
	}

	public BioSensitiveIdentificationDocumentDataModel? GetSessionSensitiveDataFromResult(BioSession session, BioSessionResultStorageData result)
	{

		// For each image, a missing part makes the whole expression null. Null differs from false,
		// so it yields a null URL. Empty content yields true and also gives null. Only non-empty
		// content produces a URL.
		if (result.DocumentData is {} docData) {
			return new BioSensitiveIdentificationDocumentDataModel {
				BackImageUrl = docData.BackImage?.Content.IsNullOrEmpty() != false
					? null
					: bioSensitiveDataService.GetUrlFromResultData(session, BioSensitiveDataTypes.CapturedDocumentBackImage)
					,

				FrontImageUrl = docData.FrontImage?.Content.IsNullOrEmpty() != false
					? null
					: bioSensitiveDataService.GetUrlFromResultData(session, BioSensitiveDataTypes.CapturedDocumentFrontImage),

				FaceCropImageUrl = docData.FaceCropImage?.Content.IsNullOrEmpty() != false
					? null
					: bioSensitiveDataService.GetUrlFromResultData(session, BioSensitiveDataTypes.CapturedDocumentFaceCropImage),

				FileUrl = docData.File?.Content.IsNullOrEmpty() != false
					? null
					: bioSensitiveDataService.GetUrlFromResultData(session, BioSensitiveDataTypes.CapturedDocumentFile),
			};
		}

		// A stored result without document data has nothing to link, so the caller receives no
		// document model.
		return null;
	}

}
