/*
 * Generic base for processors whose server call takes an ID document scan.
 * ValidateAndPrepareContextAsync rejects requests with no IdScan, and CheckReplayAsync passes the
 * scan to the replay check service. After the server responds, GetAttemptStorageData copies the
 * full server result plus the request's scan and images into a new storage record.
 * GenerateClientResponse builds a smaller client reply and adds document data and image crops only
 * for the customized interaction method. The processors in this document build on it by overriding
 * SendRequestAsync and by extending the storage and response objects that these methods create.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Api.IdScan;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Services.Bio;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Services.FaceTec.Processors
{
	/// <summary>
	/// The new() constraints on TRequest, TStorage and TResponse let this class create those
	/// objects itself with object initializers. Derived classes can then add their own fields to
	/// the results of the base calls.
	/// </summary>
	public abstract class FaceTecIdScanProcessor<TContext, TServerResponse, TRequest, TStorage, TResponse> :
		FaceTecRequestProcessor<TContext, TServerResponse, TRequest, TResponse>
		where TContext : FaceTecRequestContext<TServerResponse, TRequest, TResponse>
		where TServerResponse : FaceTecServerIdScanBaseResponse
		where TRequest : FaceTecIdScanOnlyRequest, new()
		where TStorage : FaceTecIdScanAttemptStorageData, new()
		where TResponse : FaceTecIdScanBaseResponse, new()
	{
		private FaceTecReplayCheckService _replayCheckService;

		protected FaceTecIdScanProcessor(
			ILogger logger,
			Abstractions.ITimeProvider timeProvider,
			FaceTecService faceTecService,
			FaceTecRepository faceTecRepository,
			FaceTecReplayCheckService replayCheckService,
			BioService bioService,
			BioSessionsRepository bioSessionsRepository,
			FaceTecServerClient faceTecServerClient
		) : base(logger, timeProvider, faceTecService, faceTecRepository, bioService, bioSessionsRepository, faceTecServerClient)
		{
			_replayCheckService = replayCheckService;
		}

		public override TStorage GetAttemptStorageData(TContext context)
		{
			// Both context.Request and context.ServerResponse are read below without null checks,
			// so they must be set before this is called.
			var request = context.Request;
			var serverResponse = context.ServerResponse;
			// SessionId and AttemptId are null when the context has no FaceTec session or attempt.
			// The security checks fold in ReplayCheckSuccess, as the client response does for
			// ID-scan-only.
			var storage = new TStorage
			{
				Success = serverResponse.Success,
				WasProcessed = serverResponse.WasProcessed,
				Error = serverResponse.Error,
				IsCompletelyDone = serverResponse.IsCompletelyDone,
				DidCompleteIDScanWithoutMatchingOCRTemplate = serverResponse.DidCompleteIDScanWithoutMatchingOCRTemplate,
				SessionId = context.FaceTecSession?.Id,
				AttemptId = context.FaceTecAttempt?.Id,
				AdditionalSessionData = serverResponse.AdditionalSessionData,
				ServerInfo = serverResponse.ServerInfo,
				ScanResultBlob = serverResponse.ScanResultBlob,

				DocumentData = serverResponse.DocumentData,
				IdScan = request.IdScan,
				PhotoIDBackCrop = serverResponse.PhotoIDBackCrop,
				PhotoIDFrontCrop = serverResponse.PhotoIDFrontCrop,
				PhotoIDFaceCrop = serverResponse.PhotoIDFaceCrop,
				PhotoIDPrimarySignatureCrop = serverResponse.PhotoIDPrimarySignatureCrop,
				PhotoIDSecondarySignatureCrop = serverResponse.PhotoIDSecondarySignatureCrop,
				ExtractedNFCImage = serverResponse.ExtractedNFCImage,
				PhotoIDTamperingEvidenceFrontImage = serverResponse.PhotoIDTamperingEvidenceFrontImage,
				PhotoIDTamperingEvidenceBackImage = serverResponse.PhotoIDTamperingEvidenceBackImage,
				BarcodeData = serverResponse.BarcodeData,
				AutoExtractedOCRData = serverResponse.AutoExtractedOCRData,
				UserConfirmedExtractedData = serverResponse.UserConfirmedExtractedData,

				DidCompleteIDScanWithUnexpectedMedia = serverResponse.DidCompleteIDScanWithUnexpectedMedia,
				IdScanAgeEstimateGroupV2EnumInt = serverResponse.IdScanAgeEstimateGroupV2EnumInt,
				IdScanAgeEstimateGroupEnumInt = serverResponse.IdScanAgeEstimateGroupEnumInt,
				IdQualityIssueDetected = serverResponse.IdQualityIssueDetected,
				IdScanSessionId = serverResponse.IdScanSessionId,
				IdScanAgeV2GroupEnumInt = serverResponse.IdScanAgeV2GroupEnumInt,
				PhotoIDNextStepEnumInt = serverResponse.PhotoIDNextStepEnumInt,
				UnexpectedMediaEncounteredAtLeastOnce = serverResponse.UnexpectedMediaEncounteredAtLeastOnce,
				ScannedIDPhotoFaceFoundWithMinimumQuality = serverResponse.ScannedIDPhotoFaceFoundWithMinimumQuality,
				DidMatchIDScanToOCRTemplate = serverResponse.DidMatchIDScanToOCRTemplate,
				IsReadyForUserConfirmation = serverResponse.IsReadyForUserConfirmation,
				IsIDScanIncomplete = serverResponse.IsIDScanIncomplete,
				WatermarkAndHologramStatusEnumInt = serverResponse.WatermarkAndHologramStatusEnumInt,
				TextOnDocumentStatusEnumInt = serverResponse.TextOnDocumentStatusEnumInt,
				FaceOnDocumentStatusEnumInt = serverResponse.FaceOnDocumentStatusEnumInt,
				MrzStatusEnumInt = serverResponse.MrzStatusEnumInt,
				BarcodeStatusEnumInt = serverResponse.BarcodeStatusEnumInt,
				NfcAuthenticationStatusEnumInt = serverResponse.NfcAuthenticationStatusEnumInt,
				NfcStatusEnumInt = serverResponse.NfcStatusEnumInt,
				DigitalIDSpoofStatusEnumInt = serverResponse.DigitalIDSpoofStatusEnumInt,
				FullIDStatusEnumInt = serverResponse.FullIDStatusEnumInt,
				IdScanSecurityChecks = serverResponse.IdScanSecurityChecks.ToIdScanSecurityChecks(context.ReplayCheckSuccess),
				IdScanFrontImage = request.IdScanFrontImage,
				IdScanBackImage = request.IdScanBackImage
			};
			return storage;
		}

		public override Task<byte[]> CheckReplayAsync(TContext context)
		{
			// The scan is checked against records reached through FaceTecRepository. The byte
			// array result comes straight from the replay service.
			return _replayCheckService.CheckIdScanReplayAsync(context.Request.IdScan, FaceTecRepository);
		}

		public override Task ValidateAndPrepareContextAsync(TContext context)
		{
			// A null or empty IdScan fails with an ArgumentException, whose parameter name is
			// "IdScan". Derived overrides call this first, so they stop before doing any further
			// work.
			if (context.Request.IdScan.IsNullOrEmpty())
				throw new ArgumentException("IdScan request must contain IdScan", nameof(FaceTecIdScanOnlyRequest.IdScan));
			return Task.CompletedTask;
		}

		public override TResponse GenerateClientResponse(TContext context)
		{
			var serverResponse = context.ServerResponse;
			// These fields go to every client, whatever the interaction method. SessionState and
			// SessionEnded come from the context, not from the server.
			var response = new TResponse
			{
				Success = serverResponse.Success,
				WasProcessed = serverResponse.WasProcessed,
				Error = serverResponse.Error,
				IsCompletelyDone = serverResponse.IsCompletelyDone,
				ScanResultBlob = serverResponse.ScanResultBlob,
				AttemptId = context.FaceTecAttempt?.Id,
				SessionId = context.FaceTecSession?.Id,
				SessionState = context.SessionState,
				SessionEnded = context.SessionEnded
			};
			// BioSession is dereferenced without a null check here, so it must be present. Only
			// the FaceTecCustomized interaction method receives the extracted document data,
			// crops, OCR, barcode, NFC image, signatures, tampering evidence and user-confirmed
			// data. Any other method gets just the status and identifier fields set above.
			if (context.BioSession.InteractionMethod == Api.BioSessionInteractionMethods.FaceTecCustomized)
			{
				response.DidCompleteIDScanWithoutMatchingOCRTemplate = serverResponse.DidCompleteIDScanWithoutMatchingOCRTemplate;

				response.DocumentData = serverResponse.DocumentData;
				response.PhotoIDBackCrop = serverResponse.PhotoIDBackCrop;
				response.PhotoIDFaceCrop = serverResponse.PhotoIDFaceCrop;
				response.PhotoIDFrontCrop = serverResponse.PhotoIDFrontCrop;
				response.AutoExtractedOCRData = serverResponse.AutoExtractedOCRData;
				response.BarcodeData = serverResponse.BarcodeData;
				response.ExtractedNFCImage = serverResponse.ExtractedNFCImage;
				response.PhotoIDPrimarySignatureCrop = serverResponse.PhotoIDPrimarySignatureCrop;
				response.PhotoIDSecondarySignatureCrop = serverResponse.PhotoIDSecondarySignatureCrop;
				response.PhotoIDTamperingEvidenceBackImage = serverResponse.PhotoIDTamperingEvidenceBackImage;
				response.PhotoIDTamperingEvidenceFrontImage = serverResponse.PhotoIDTamperingEvidenceFrontImage;
				response.UserConfirmedExtractedData = serverResponse.UserConfirmedExtractedData;
			}
			return response;
		}
	}
}
