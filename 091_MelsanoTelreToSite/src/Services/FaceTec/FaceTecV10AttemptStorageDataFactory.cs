/*
 * Converts a FaceTec v10 server session response into the storage model for one attempt, chosen by
 * session type. Build dispatches to a resolver, which picks the result part of the response to use
 * and passes it to a builder. Each builder creates the storage object, calls a shared populate
 * step for the fields common to its family, and then adds the match-specific fields. Liveness
 * session types can fall back to the response's history result, which is stored as an unsuccessful
 * history attempt; ID scan types have no fallback. ServerInfo always comes from the enclosing
 * response.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Classes.FaceTec.Server;
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;

namespace Melsano.TelreTo.Site.Services.FaceTec;

/// <summary>
/// Factory for transforming FaceTec v10 server session responses into v10 attempt storage data models.
/// </summary>
public static class FaceTecV10AttemptStorageDataFactory
{
	/// <summary>
	/// Builds a v10 attempt storage data object from a v10 server session response.
	/// </summary>
	/// <param name="sessionType">The FaceTec session type.</param>
	/// <param name="response">The v10 server session response.</param>
	/// <returns>The v10 attempt storage data.</returns>
	public static IFaceTecV10AttemptStorageData Build(FaceTecSessionTypes sessionType, FaceTecV10ServerSessionResponse response)
	{
		// Session types other than these four throw NotSupportedException. Each resolver throws
		// InvalidOperationException when the response lacks the part that type needs, so callers
		// get a populated object or an exception, never null.
		return sessionType switch
		{
			FaceTecSessionTypes.Liveness3d =>
				resolveLiveness3d(response),
			FaceTecSessionTypes.Liveness3dMatch3d =>
				resolveLiveness3dMatch3d(response),
			FaceTecSessionTypes.IdScan =>
				resolveIdScan(response),
			FaceTecSessionTypes.IdScanMatch3d2d =>
				resolveIdScanMatch3d2d(response),
			_ =>
				throw new System.NotSupportedException($"Session type {sessionType} is not supported for v10 attempt storage data"),
		};
	}

	#region Resolvers

	private static IFaceTecV10AttemptStorageData resolveLiveness3d(FaceTecV10ServerSessionResponse response)
	{
		// A direct result takes precedence over history. Both paths yield the same storage type
		// and differ only in IsHistoryResult and in which fields are filled.
		if (response.Liveness3dResult is not null)
			return buildLiveness3d(response, response.Liveness3dResult);

		if (response.HistoryResult?.Liveness3DHistoryResult is not null)
			return buildLiveness3dHistory(response, response.HistoryResult.Liveness3DHistoryResult);

		throw new System.InvalidOperationException("Expected a liveness3d result or liveness3d history result");
	}

	private static IFaceTecV10AttemptStorageData resolveLiveness3dMatch3d(FaceTecV10ServerSessionResponse response)
	{
		if (response.Liveness3dMatch3d3dResult is not null)
			return buildLiveness3dMatch3d3d(response, response.Liveness3dMatch3d3dResult);

		// This fallback uses the Match3D3D history entry and still produces a Liveness3dMatch3d3d
		// object, with Success forced to false.
		if (response.HistoryResult?.Match3D3DHistoryResult is not null)
			return buildLiveness3dMatch3d3dHistory(response, response.HistoryResult.Match3D3DHistoryResult);

		throw new System.InvalidOperationException("Expected a liveness3d match3d3d result or match3d3d history result");
	}

	private static IFaceTecV10AttemptStorageData resolveIdScan(FaceTecV10ServerSessionResponse response)
	{
		// ID scan sessions have no history fallback, so a missing result is always an error.
		if (response.IdScanOnlyResult is not null)
			return buildIdScan(response, response.IdScanOnlyResult);

		throw new System.InvalidOperationException("Expected an id scan result");
	}

	private static IFaceTecV10AttemptStorageData resolveIdScanMatch3d2d(FaceTecV10ServerSessionResponse response)
	{
		if (response.IdScanMatch3d2dResult is not null)
			return buildIdScanMatch3d2d(response, response.IdScanMatch3d2dResult);

		throw new System.InvalidOperationException("Expected an id scan match3d2d result");
	}

	#endregion

	#region Liveness3d builder

	private static FaceTecV10Liveness3dAttemptStorageData buildLiveness3d(FaceTecV10ServerSessionResponse response, FaceTecV10ServerLiveness3dResult result)
	{
		var data = new FaceTecV10Liveness3dAttemptStorageData();
		populateLiveness3dBase(response, data, result);
		return data;
	}

	private static FaceTecV10Liveness3dMatch3d3dAttemptStorageData buildLiveness3dMatch3d3d(FaceTecV10ServerSessionResponse response, FaceTecV10ServerLiveness3dMatch3d3dResult result)
	{
		var data = new FaceTecV10Liveness3dMatch3d3dAttemptStorageData();
		// The match result and its storage type extend the plain liveness types. The shared step
		// fills the common fields, and only MatchLevel is added here.
		populateLiveness3dBase(response, data, result);
		data.MatchLevel = result.MatchLevel;
		return data;
	}

	private static void populateLiveness3dBase(FaceTecV10ServerSessionResponse response, FaceTecV10Liveness3dAttemptStorageData data, FaceTecV10ServerLiveness3dResult result)
	{
		data.Success = result.Success;
		data.IsHistoryResult = false;

		// This check runs after Success is copied and before any other field. A successful result
		// with a missing or empty AuditTrailImage aborts the build, while a failed result may omit
		// the image.
		if (result.Success && result.AuditTrailImage.IsNullOrEmpty())
		{
			throw new System.InvalidOperationException("FaceTec liveness3d result reported success but carried no AuditTrailImage.");
		}

		data.LivenessStatus = result.LivenessStatus;
		data.FaceMap = result.FaceMap;
		data.AuditTrailImage = result.AuditTrailImage;
		data.OfficialIDPhotoImage = result.OfficialIDPhotoImage;
		data.SessionMetadata = result.SessionMetadata;
		data.SessionExtraFlags = result.SessionExtraFlags;
		// ServerInfo is read from the response, not from the result, because it is shared by all
		// result kinds.
		data.ServerInfo = response.ServerInfo;
	}

	#endregion

	#region IdScan builder

	private static FaceTecV10IdScanAttemptStorageData buildIdScan(FaceTecV10ServerSessionResponse response, FaceTecV10ServerIdScanOnlyResult result)
	{
		var data = new FaceTecV10IdScanAttemptStorageData();
		populateIdScanBase(response, data, result);
		return data;
	}

	private static FaceTecV10IdScanMatch3d2dAttemptStorageData buildIdScanMatch3d2d(FaceTecV10ServerSessionResponse response, FaceTecV10ServerIdScanMatch3d2dResult result)
	{
		var data = new FaceTecV10IdScanMatch3d2dAttemptStorageData();
		// Same pattern as the liveness match: the shared step copies the ID scan fields, then the
		// three match-only values are set on top.
		populateIdScanBase(response, data, result);
		data.MatchLevel = result.MatchLevel;
		data.MatchLevelNFCToFaceMap = result.MatchLevelNFCToFaceMap;
		data.FaceMapAgeEstimateV2Group = result.FaceMapAgeEstimateV2Group;
		return data;
	}

	private static void populateIdScanBase(FaceTecV10ServerSessionResponse response, FaceTecV10IdScanAttemptStorageData data, FaceTecV10ServerIdScanOnlyResult result)
	{
		// Straight field-for-field copy with no checks, so null images, document data or statuses
		// pass through unchanged.
		data.Success = result.Success;
		data.DocumentData = result.DocumentData;
		data.IdScanSessionId = result.IdScanSessionId;
		data.PhotoIDNextStep = result.PhotoIDNextStep;
		data.IdScanAgeEstimateV2Group = result.IdScanAgeEstimateV2Group;
		data.FullIDStatus = result.FullIDStatus;
		data.ExpectedMediaStatus = result.ExpectedMediaStatus;
		data.NfcStatus = result.NfcStatus;
		data.NfcAuthenticationStatus = result.NfcAuthenticationStatus;
		data.BarcodeStatus = result.BarcodeStatus;
		data.MrzStatus = result.MrzStatus;
		data.FaceOnDocumentStatus = result.FaceOnDocumentStatus;
		data.TextOnDocumentStatus = result.TextOnDocumentStatus;
		data.WatermarkAndHologramStatus = result.WatermarkAndHologramStatus;
		data.IdFacePhotoFoundWithoutQualityIssueDetected = result.IdFacePhotoFoundWithoutQualityIssueDetected;
		data.IsUniversalIDMode = result.IsUniversalIDMode;
		data.IdFoundWithoutQualityIssueDetected = result.IdFoundWithoutQualityIssueDetected;
		data.DidMatchIDScanToOCRTemplate = result.DidMatchIDScanToOCRTemplate;
		data.UnexpectedMediaEncounteredAtLeastOnce = result.UnexpectedMediaEncounteredAtLeastOnce;
		data.PhotoIDFaceCrop = result.PhotoIDFaceCrop;
		data.PhotoIDFrontCrop = result.PhotoIDFrontCrop;
		data.PhotoIDBackCrop = result.PhotoIDBackCrop;
		data.PhotoIDFrontImage = result.PhotoIDFrontImage;
		data.PhotoIDBackImage = result.PhotoIDBackImage;
		data.PhotoIDPrimarySignatureCrop = result.PhotoIDPrimarySignatureCrop;
		data.PhotoIDSecondarySignatureCrop = result.PhotoIDSecondarySignatureCrop;
		data.ExtractedNFCImage = result.ExtractedNFCImage;
		data.PhotoIDTamperingEvidenceFrontImage = result.PhotoIDTamperingEvidenceFrontImage;
		data.PhotoIDTamperingEvidenceBackImage = result.PhotoIDTamperingEvidenceBackImage;
		data.BarcodeData = result.BarcodeData;
		data.NfcData = result.NfcData;
		data.AutoExtractedOCRData = result.AutoExtractedOCRData;
		data.UserConfirmedExtractedData = result.UserConfirmedExtractedData;
		data.TemplateInfo = result.TemplateInfo;
		data.SessionMetadata = result.SessionMetadata;
		data.SessionExtraFlags = result.SessionExtraFlags;
		data.ServerInfo = response.ServerInfo;
	}

	#endregion

	#region History builders

	private static FaceTecV10Liveness3dAttemptStorageData buildLiveness3dHistory(FaceTecV10ServerSessionResponse response, FaceTecV10Liveness3dHistoryResult historyResult)
	{
		var data = new FaceTecV10Liveness3dAttemptStorageData();
		populateLiveness3dHistoryBase(response, data, historyResult);
		return data;
	}

	private static FaceTecV10Liveness3dMatch3d3dAttemptStorageData buildLiveness3dMatch3d3dHistory(FaceTecV10ServerSessionResponse response, FaceTecV10Liveness3dMatch3d3dHistoryResult historyResult)
	{
		var data = new FaceTecV10Liveness3dMatch3d3dAttemptStorageData();
		populateLiveness3dHistoryBase(response, data, historyResult);
		data.MatchLevel = historyResult.MatchLevel;
		return data;
	}

	private static void populateLiveness3dHistoryBase(FaceTecV10ServerSessionResponse response, FaceTecV10Liveness3dAttemptStorageData data, FaceTecV10Liveness3dHistoryResult historyResult)
	{
		// A history entry is stored as a failure whatever it contains, and IsHistoryResult marks
		// it as such. It carries AuditTrailImageSequence instead of AuditTrailImage. FaceMap,
		// OfficialIDPhotoImage and SessionExtraFlags are left as the newly constructed object has
		// them, so readers must check IsHistoryResult before relying on those fields.
		data.Success = false;
		data.IsHistoryResult = true;
		data.LivenessStatus = historyResult.LivenessStatus;
		data.AuditTrailImageSequence = historyResult.AuditTrailImageSequence;
		data.SessionMetadata = historyResult.SessionMetadata;
		data.ServerInfo = response.ServerInfo;
	}

	#endregion
}
