/*
 * Serves one request at a time from the FaceTec v10 client SDK inside a bio session. A caller
 * first gets a launch through one of the GetNext or GetStartup methods, which stores a launch row
 * and returns its id; the SDK then sends that id back in SdkRequest. ProcessSessionRequestAsync
 * checks the launch, applies the session transaction limit, builds and forwards a server request,
 * and relays the response blob. When the server returns a result, it creates the FaceTecSession on
 * the first result, records an attempt and hands liveness or ID scan results to the specialized
 * service, which gets this instance and reads or changes its state.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RT.Comb;
using FaceTecBehaviorOverrides = Melsano.TelreTo.Site.Classes.FaceTecBehaviorOverrides;

namespace Melsano.TelreTo.Site.Services.FaceTec;

public partial class FaceTecSessionRequestProcessor {

	private ILogger<FaceTecSessionRequestProcessor> logger;
	private IOptions<BioConfig> bioConfig;
	private ICombProvider combProvider;
	private Melsano.Abstractions.ITimeProvider timeProvider;
	private BlobStorage blobStorage;
	private AppDbContext dbContext;
	private TransactionService transactionService;
	private TransactionLimitingService transactionLimitingService;
	private FaceTecRepository faceTecRepository;
	private FaceTecServerClient faceTecServer;
	private FaceTecTransactionService faceTecTransactionService;
	private FaceTecEncryptionKeyManager faceTecEncryptionKeyManager;
	private FaceTecService faceTecService;
	private BioSessionTransactionService bioSessionTransactionService;
	private BioSessionsRepository bioSessionsRepository;
	private FaceTecIdScanService faceTecIdScanService;
	/// <summary>
	/// Set by the server call in ProcessSessionRequestAsync and read afterwards by hasResult,
	/// handleResultAsync and registerSessionAsync; it is null before that call.
	/// </summary>
	private FaceTecV10ServerSessionResponse serverResponse;

	public FaceTecSessionRequestProcessor(
		ILogger<FaceTecSessionRequestProcessor> logger,
		IOptions<BioConfig> bioConfig,
		ICombProvider combProvider,
		Melsano.Abstractions.ITimeProvider timeProvider,
		BlobStorage blobStorage,
		AppDbContext dbContext,
		TransactionService transactionService,
		TransactionLimitingService transactionLimitingService,
		FaceTecRepository faceTecRepository,
		FaceTecServerClient faceTecServer,
		FaceTecTransactionService faceTecTransactionService,
		FaceTecEncryptionKeyManager faceTecEncryptionKeyManager,
		FaceTecService faceTecService,
		BioSessionTransactionService bioSessionTransactionService,
		BioSessionsRepository bioSessionsRepository,
		FaceTecIdScanService faceTecIdScanService
	) {
		this.logger = logger;
		this.bioConfig = bioConfig;
		this.combProvider = combProvider;
		this.timeProvider = timeProvider;
		this.blobStorage = blobStorage;
		this.dbContext = dbContext;
		this.transactionService = transactionService;
		this.transactionLimitingService = transactionLimitingService;
		this.faceTecRepository = faceTecRepository;
		this.faceTecServer = faceTecServer;
		this.faceTecTransactionService = faceTecTransactionService;
		this.faceTecEncryptionKeyManager = faceTecEncryptionKeyManager;
		this.faceTecService = faceTecService;
		this.bioSessionTransactionService = bioSessionTransactionService;
		this.bioSessionsRepository = bioSessionsRepository;
		this.faceTecIdScanService = faceTecIdScanService;

		// Set once per instance; ID scan requests get a copy of this list, and
		// PostProcessIdScanRequestAsync appends its extra overrides to that copy.
		IdScanDefaultBehaviorOverrides = new[] {
			FaceTecBehaviorOverrides.IGNORE_BARCODE_CHECK,
			FaceTecBehaviorOverrides.SKIP_NFC,
			FaceTecBehaviorOverrides.SKIP_USER_CONFIRMATION,
			FaceTecBehaviorOverrides.SKIP_ARR,
		};
	}

	/// <summary>
	/// Inputs the caller assigns before ProcessSessionRequestAsync; Subscription supplies the
	/// minimum document match level and the monthly transaction key.
	/// </summary>
	public Subscription Subscription { get; set; }
	public BioSession BioSession { get; set; }
	public ISpecializedBioSessionService SpecializedService { get; set; }
	public FaceTecV10SessionRequest SdkRequest { get; set; }
	public FaceTecSubject AuthenticationSubject { get; set; }
	/// <summary>
	/// The previous FaceMap is deleted only after the server call and the save have succeeded; a
	/// failed delete is logged and not rethrown.
	/// </summary>
	public FaceTecFaceMap PreviousFaceMap { get; set; }
	public bool DeletePreviousFaceMap { get; set; }

	/// <summary>
	/// Filled during processing. In the limit-reached case, ServerRequest stays null and
	/// SdkResponse carries no blob.
	/// </summary>
	public FaceTecV10ServerSessionRequest ServerRequest { get; private set; }
	public FaceTecV10SessionResponse SdkResponse { get; private set; }
	public FaceTecSession? FaceTecSession { get; private set; }
	/// <summary>
	/// Read from launchInfo, so it can only be used after ProcessSessionRequestAsync has loaded the
	/// launch.
	/// </summary>
	public FaceTecSessionTypes SessionType { get => launchInfo.Action.ToSessionType(); }
	public IFaceTecV10AttemptStorageData? AttemptStorageData { get; private set; }
	public FaceTecAttempt? CurrentAttempt { get; private set; }

	private bool isStartup => launchInfo.Action == FaceTecV10SdkActions.Startup;
	/// <summary>
	/// Null until handleResultAsync builds AttemptStorageData, so session and attempt registration
	/// must come after that step.
	/// </summary>
	private FaceTecV10SessionMetadata _metadata => AttemptStorageData?.SessionMetadata;
	private FaceTecLaunchInfo launchInfo;

	/// <summary>
	/// Server-imposed overrides applied to every v10 IDScan Server request.
	/// </summary>
	public readonly IReadOnlyList<FaceTecBehaviorOverrides> IdScanDefaultBehaviorOverrides;
	/// <summary>
	/// The specialized service picks the next action, which is then stored as a new launch.
	/// </summary>
	public async Task<FaceTecV10NextSdkActionResponse> GetNextLivenessSdkActionAsync() {
		var nextAction = await SpecializedService.GetNextLiveness3dSdkActionAsync(BioSession);
		return await registerLaunchAsync(nextAction);
	}

	public async Task<FaceTecV10NextSdkActionResponse> GetNextIdScanSdkActionAsync() {
		var nextAction = await SpecializedService.GetNextIdScanSdkActionAsync(BioSession);
		return await registerLaunchAsync(nextAction);
	}

	/// <summary>
	/// A startup launch makes ProcessSessionRequestAsync skip the per-type request preparation.
	/// </summary>
	public async Task<FaceTecV10NextSdkActionResponse> GetStartupActionAsync() {
		return await registerLaunchAsync(FaceTecV10SdkActions.Startup);
	}

	/// <summary>
	/// Each SDK launch gets its own row; the SDK sends its id back with every request of the launch.
	/// </summary>
	private async Task<FaceTecV10NextSdkActionResponse> registerLaunchAsync(FaceTecV10SdkActions action) {
		// The launch is saved at once so that its id exists before the SDK sends it back.
		var launch = new FaceTecLaunchInfo {
			Id = combProvider.Create(),
			BioSessionId = BioSession.Id,
			Action = action,
		};
		await dbContext.FaceTecLaunchInfos.AddAsync(launch);
		await dbContext.SaveChangesAsync();

		return new FaceTecV10NextSdkActionResponse {
			NextAction = action,
			LaunchInfoId = launch.Id,
		};
	}

	/// <summary>
	/// Marks the bio session failed and ends it without storing any launch row.
	/// </summary>
	private async Task<FaceTecV10NextSdkActionResponse> endSessionWithoutLaunchAsync(BioSessionAbortReasons abortReason) {
		bioSessionsRepository.SetSessionFailed(BioSession, abortReason);
		await dbContext.SaveChangesAsync();

		return new FaceTecV10NextSdkActionResponse {
			SessionEnded = true,
		};
	}

	public async Task ProcessSessionRequestAsync() {
		// An unknown launch id throws before any state changes.
		launchInfo = await dbContext.FaceTecLaunchInfos.FirstOrDefaultAsync(fi => fi.Id == SdkRequest.LaunchInfoId)
			?? throw new InvalidOperationException("Requested invalid launch id");

		// Stops a client from using a launch id that belongs to another bio session.
		if (launchInfo.BioSessionId != BioSession.Id) {
			throw new InvalidOperationException("Cross-session launch Id is not allowed");
		}

		// Once a launch has produced a FaceTecSession, it is reused, so handleResultAsync does not
		// register a second session for the same launch.
		if (launchInfo.SessionId is not null) {
			FaceTecSession = await faceTecRepository.GetRequiredSessionByIdAsync(launchInfo.SessionId.Value);
		}

		// The limit is checked before the server is called; when it is reached, the session is
		// failed and saved, and the SDK is told the session ended.
		var exceededSessionTransactionLimit = await bioSessionTransactionService.IsSessionTransactionLimitReachedAsync(BioSession);

		if (exceededSessionTransactionLimit) {
			bioSessionsRepository.SetSessionFailed(BioSession, BioSessionAbortReasons.ExceededSessionTransactionLimit);
			await dbContext.SaveChangesAsync();

			SdkResponse = new FaceTecV10SessionResponse {
				SessionEnded = true,
			};
			return;
		}

		// The stored history is sent back only when an earlier response saved it and the server's
		// launch id is known. The dictionary is keyed by the server launch id, while the blob is
		// read under the local launch row id that saveLaunchHistoryAsync used.
		ServerRequest = new FaceTecV10ServerSessionRequest {
			RequestBlob = SdkRequest.RequestBlob,
			IsReplay = await faceTecService.CheckV10ReplayAsync(launchInfo.Id, SdkRequest.RequestBlob),
			HistoryData = (launchInfo.HasHistoryData && launchInfo.LaunchId is not null)
				? new Dictionary<string, byte[]> {
					[launchInfo.LaunchId.Value.ToString()] = await blobStorage.GetAsync(BlobStorageFolders.FaceTecLaunchHistory, launchInfo.Id.ToString())
				} : null,
		};

		// The specialized service fills fields such as FaceMap through this instance; the match
		// types throw here, before the server call, when no FaceMap was supplied.
		if (!isStartup) {
			if(SessionType.HasLiveness3d()) {
				await SpecializedService.PrepareFaceTecLiveness3dRequestAsync(this);
				if(SessionType == FaceTecSessionTypes.Liveness3dMatch3d && ServerRequest.FaceMap.IsNullOrEmpty()) {
					throw new InvalidOperationException($"FaceMap is required for {nameof(FaceTecSessionTypes.Liveness3dMatch3d)}");
				}
			}

			if (SessionType.HasIdScan()) {
				await SpecializedService.PrepareFaceTecIdScanRequestAsync(this);
				if(SessionType == FaceTecSessionTypes.IdScanMatch3d2d && ServerRequest.FaceMap.IsNullOrEmpty()) {
					throw new InvalidOperationException($"FaceMap is required for {nameof(FaceTecSessionTypes.IdScanMatch3d2d)}");
				}
				// ToList makes a new list, so later changes to the request's overrides leave the
				// defaults untouched.
				ServerRequest.BehaviorOverrides = IdScanDefaultBehaviorOverrides.ToList();
			}
		}
		// Any failure from the server call through the save is recorded on the bio session and
		// then rethrown.
		try {
			serverResponse = await faceTecServer.ProcessV10RequestAsync(ServerRequest);
			// Counts completed server calls for this launch; the count is saved by the
			// SaveChangesAsync below.
			launchInfo.RoundTrips++;
			processResponseLaunchId();
			// New history replaces the blob stored under the same launch key.
			if (!serverResponse.SessionHistoryData.IsNullOrEmpty()) {
				await saveLaunchHistoryAsync(serverResponse.SessionHistoryData);
			}

			SdkResponse = new FaceTecV10SessionResponse {
				ResponseBlob = serverResponse.ResponseBlob
			};

			// Attempts and sessions are registered only when the response carries one of the
			// result objects.
			if (hasResult()) {
				await handleResultAsync();
			}

			await dbContext.SaveChangesAsync();

			// Logs at most the first four bytes as lowercase hex; a 2-byte blob gives four
			// characters, and an empty or missing blob gives an empty string.
			var blobPrefix = SdkRequest.RequestBlob.IsNullOrEmpty()
				? ""
				: Convert.ToHexString(SdkRequest.RequestBlob, 0, Math.Min(4, SdkRequest.RequestBlob.Length)).ToLowerInvariant();
			logger.LogInformation(
				"FaceTec v10 replay check: bioSessionId={BioSessionId} launchInfoId={LaunchInfoId} action={Action} roundTrip={RoundTrip} replayCheckConsulted={Consulted} wasReplay={WasReplay} blobPrefix={BlobPrefix}",
				BioSession.Id, launchInfo.Id, launchInfo.Action, launchInfo.RoundTrips, serverResponse.ReplayCheckConsulted, ServerRequest.IsReplay, blobPrefix);
		} catch (Exception ex) {
			await bioSessionsRepository.TryPersistServerErrorAsync(BioSession, ex);
			throw;
		}

		// Reached only when the try block completed without an exception.
		if (DeletePreviousFaceMap) {
			try {
				await faceTecService.DeleteFaceMapBlobAndSaveChangesAsync(PreviousFaceMap);
			} catch (Exception ex) {
				logger.LogWarning(ex, "An exception ocurred while trying to delete previous FaceMap: Id={FaceMapId}", PreviousFaceMap?.Id);
			}
		}
	}

	/// <summary>
	/// Order matters: the session needs AttemptStorageData for its success flag and metadata, and
	/// the attempt needs the session. SessionEnded is set if a handler ended the bio session.
	/// </summary>
	private async Task handleResultAsync() {
		AttemptStorageData = FaceTecV10AttemptStorageDataFactory.Build(SessionType, serverResponse);

		if (FaceTecSession == null) {
			await registerSessionAsync();
		}

		await registerAttemptAsync();

		if (SessionType.HasLiveness3d()) {
			await handleLiveness3dResultAsync();
		}

		if (SessionType.HasIdScan()) {
			await handleIdScanResultAsync();
		}

		if (BioSession.IsEnded) {
			SdkResponse.SessionEnded = true;
		}
	}

	private async Task handleLiveness3dResultAsync() {
		// DateSucceeded and LivenessComplete are set before the specialized handler runs, so the
		// handler sees them.
		if (AttemptStorageData.Success) {
			FaceTecSession.DateSucceeded = timeProvider.Now;
			SdkResponse.LivenessComplete = true;
		}
		await SpecializedService.HandleFaceTecLiveness3dResultAsync(this);
	}

	private async Task handleIdScanResultAsync() {
		var idScanEnrichment = SpecializedService.GetFaceTecIdScanEnrichment(BioSession);
		await faceTecIdScanService.HandleIdScanResultAsync(BioSession, this, idScanEnrichment);
	}

	/// <summary>
	/// Acts only on a successful scan whose next step is USER_CONFIRM or COMPLETE. For Match3d2d
	/// data, it records the matched level and the minimum level, where the subscription value wins
	/// over the config value. DateSucceeded is set only if no failure was derived.
	/// </summary>
	public void ApplyPassiveIdScanCompletion(FaceTecV10IdScanAttemptStorageData idScanData) {
        if (idScanData.Success && idScanData.PhotoIDNextStep is FaceTecV10PhotoIDScanNextStep.USER_CONFIRM or FaceTecV10PhotoIDScanNextStep.COMPLETE) {
            SdkResponse.IdScanComplete = true;

            if (idScanData is FaceTecV10IdScanMatch3d2dAttemptStorageData match3d2dData) {
                BioSession.MatchFaceToDocumentMatchedLevel = match3d2dData.MatchLevel;
                BioSession.MatchFaceToDocumentMinLevel = Subscription.DocumentFaceMatch3d2dMinMatchLevel ?? bioConfig.Value.DocumentFaceMatch3d2dMinMatchLevel;
            }

            deriveIdScanFailure(idScanData);

            if (FaceTecSession.IdScanFailure == null) {
                FaceTecSession.DateSucceeded = timeProvider.Now;
            }
        }
	}

	/// <summary>
	/// Re-sends the same blob, history and FaceMap with the original overrides plus the extras, and
	/// with IsReplay false; the new response blob replaces the one in SdkResponse. An empty
	/// expectedNextSteps accepts any step. For example, expecting COMPLETE but receiving
	/// USER_CONFIRM only logs a warning and sets UnexpectedNextStep to true.
	/// </summary>
	public async Task<FaceTecBehaviorOverridesPostProcessingResult> PostProcessIdScanRequestAsync(FaceTecBehaviorOverrides[] extraOverrides, params FaceTecV10PhotoIDScanNextStep[] expectedNextSteps) {
        logger.LogInformation("Calling PostProcessIdScanRequestAsync. ExtraOverrides: [{ExtraOverrides}], BioSession: {BioSessionId}, FaceTecAttempt: {FaceTecAttemptId}",
            string.Join(", ", extraOverrides), BioSession.Id, CurrentAttempt?.Id);

        // Overrides are null for requests that never went through ID scan preparation; the copy
        // keeps the original request's list unchanged.
        var previousOverrides = new List<FaceTecBehaviorOverrides>(ServerRequest.BehaviorOverrides ?? new());

        var newOverrides = new List<FaceTecBehaviorOverrides>(previousOverrides);
        newOverrides.AddRange(extraOverrides);

        var postProcessRequest = new FaceTecV10ServerSessionRequest {
            RequestBlob = ServerRequest.RequestBlob,
            HistoryData = ServerRequest.HistoryData,
            FaceMap = ServerRequest.FaceMap,
            IsReplay = false,
            BehaviorOverrides = newOverrides
        };

        var postProcessResponse = await faceTecServer.ProcessV10RequestAsync(postProcessRequest);

        SdkResponse.ResponseBlob = postProcessResponse.ResponseBlob;

        // The Match3d2d result comes first and the IdScanOnly result second; a response with
        // neither throws.
        var nextStep = postProcessResponse.IdScanMatch3d2dResult?.PhotoIDNextStep ?? // Match3d2d
            postProcessResponse.IdScanOnlyResult?.PhotoIDNextStep // Legacy (IdScanOnly)
            ?? throw new InvalidOperationException("FaceTec returned invalid response [PostProcessIdScanRequestAsync]");

        var unexpectedNextStep = expectedNextSteps.Length > 0 && !expectedNextSteps.Contains(nextStep);

        if (unexpectedNextStep) {
            logger.LogWarning("PostProcessIdScanRequestAsync didn't return expected next step. BioSession: {BioSessionId}, FaceTecAttempt: {FaceTecAttemptId}, NextStepReturned: {NextStepReturned}",
                BioSession.Id, CurrentAttempt?.Id, nextStep.ToString());
        }

        return new FaceTecBehaviorOverridesPostProcessingResult {
            NextStep = nextStep,
            PreviousOverrides = previousOverrides,
            AppliedOverrides = extraOverrides.ToList(),
            UnexpectedNextStep = unexpectedNextStep
        };
    }

	/// <summary>
	/// The first matching check wins: unexpected media, then an OCR template mismatch (a null match
	/// counts as a mismatch), then any known media status other than LIKELY_PHYSICAL_ID. If no
	/// check matches, IdScanFailure is left unchanged.
	/// </summary>
	private void deriveIdScanFailure(FaceTecV10IdScanAttemptStorageData idScanData) {
        if (idScanData.UnexpectedMediaEncounteredAtLeastOnce == true) {
            FaceTecSession.IdScanFailure = FaceTecIdScanFailures.UnexpectedMedia;
            return;
        }

        if (idScanData.DidMatchIDScanToOCRTemplate != true) {
            FaceTecSession.IdScanFailure = FaceTecIdScanFailures.MismatchOcrTemplate;
            return;
        }

        if (idScanData.ExpectedMediaStatus is not null and not FaceTecV10DigitalSpoofStatus.LIKELY_PHYSICAL_ID) {
            FaceTecSession.IdScanFailure = FaceTecIdScanFailures.InconclusiveSpoof;
        }
	}

	private bool hasResult() => serverResponse.Liveness3dResult != null || serverResponse.Liveness3dMatch3d3dResult != null || serverResponse.IdScanOnlyResult != null || serverResponse.IdScanMatch3d2dResult != null || serverResponse.HistoryResult != null;

	/// <summary>
	/// The first server launch id is adopted. A later, different id throws inside the try block, so
	/// the error is persisted on the bio session.
	/// </summary>
	private void processResponseLaunchId() {
		if (serverResponse.LaunchId.HasValue) {
			if (launchInfo.LaunchId.HasValue && launchInfo.LaunchId != serverResponse.LaunchId) {
				throw new InvalidOperationException("FaceTec launch id mismatch detected");
			}
			launchInfo.LaunchId = serverResponse.LaunchId;
		}
	}

	/// <summary>
	/// The blob is keyed by the local launch row id; the HasHistoryData flag is saved later with
	/// the other changes.
	/// </summary>
	private async Task saveLaunchHistoryAsync(byte[] historyData) {
		await blobStorage.PutAsync(BlobStorageFolders.FaceTecLaunchHistory, launchInfo.Id.ToString(), historyData);
		launchInfo.HasHistoryData = true;
	}

	/// <summary>
	/// The transaction is registered with the first attempt's success flag. Device and app details
	/// come from the attempt metadata, and server SDK versions come from the response's ServerInfo.
	/// </summary>
	private async Task registerSessionAsync() {
		await transactionLimitingService.GetStatusAsync(SessionType.GetTransactionType());
		FaceTecSession = new FaceTecSession {
			Id = combProvider.Create(),
			DateStarted = timeProvider.Now,
			Type = launchInfo.Action.ToSessionType(),
			SdkMajorVersion = 10,
			Transaction = transactionService.RegisterFaceTecTransaction(SessionType, AttemptStorageData.Success),
			Liveness3dMonthlyUserTransaction = await faceTecTransactionService.GetOrRegisterLiveness3dMonthlyUserTransactionAsync(Subscription.Id, _metadata.InstallationID, SessionType, AuthenticationSubject, AttemptStorageData.Success),
			BioSession = BioSession,
			EncryptionKeyId = await faceTecEncryptionKeyManager.GetCurrentEncryptionKeyIdAsync(),
			AppId = _metadata.AppID,
			InstallationId = _metadata.InstallationID,
			ClientIpAddress = _metadata.IpAddress,
			DeviceSdkVersion = _metadata.DeviceSDKVersion,
			UserAgent = _metadata.UserAgent,
			Platform = _metadata.PlatformType,
			DeviceModel = _metadata.DeviceModel,
			CoreServerSdkVersion = serverResponse.ServerInfo.CoreServerSDKVersion,
			CustomServerSdkVersion = serverResponse.ServerInfo.CustomOrStandardServerSDKVersion,
			LaunchInfo = launchInfo
		};
		await faceTecRepository.AddAsync(FaceTecSession);
	}

	/// <summary>
	/// The attempt links the server's session id to this FaceTecSession; its storage data is stored
	/// after the attempt is added.
	/// </summary>
	private async Task registerAttemptAsync() {
		CurrentAttempt = new FaceTecAttempt {
			Id = combProvider.Create(),
			Date = timeProvider.Now,
			Session = FaceTecSession,
			ServerSessionId = _metadata.SessionID,
			Success = AttemptStorageData.Success
		};
		await faceTecRepository.AddAsync(CurrentAttempt);
		await faceTecService.StoreAttemptDataAsync(CurrentAttempt, AttemptStorageData);
	}
}
