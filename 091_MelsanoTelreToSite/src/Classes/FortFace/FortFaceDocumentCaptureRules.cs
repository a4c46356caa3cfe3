using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>
/// Pure rules for the document-capture cycles of a FortFace session: the document group and
/// the sides captured so far, the side expected next, and how server responses are evaluated.
/// No I/O.
/// </summary>
public static class FortFaceDocumentCaptureRules {
	/// <summary>
	/// Picks the group of the most recent successful cycle that carries one; null when no
	/// successful cycle has a group, so later filters then match only cycles whose group is also
	/// null.
	/// </summary>
	public static Guid? CurrentGroupId(IReadOnlyList<FortFaceSession> cycles) {
		return cycles
			.Where(fs => fs.Success && fs.DocumentGroupId != null)
			.OrderByDescending(fs => fs.DateStarted)
			.Select(fs => fs.DocumentGroupId)
			.FirstOrDefault();
	}

	/// <summary>
	/// Only successful cycles of the current group count, so sides captured under an earlier group
	/// are ignored once a newer group takes over.
	/// </summary>
	public static IReadOnlySet<IdentificationDocumentSides> CapturedSides(IReadOnlyList<FortFaceSession> cycles) {
		var groupId = CurrentGroupId(cycles);
		return cycles
			.Where(fs => fs.Success && fs.DocumentGroupId == groupId && fs.DocumentSide != null)
			.Select(fs => fs.DocumentSide!.Value)
			.ToHashSet();
	}

	/// <summary>
	/// Front comes first; Back is expected only after Front is captured, even if Back was captured
	/// alone before.
	/// </summary>
	public static IdentificationDocumentSides ExpectedSide(IReadOnlyList<FortFaceSession> cycles) {
		return CapturedSides(cycles).Contains(IdentificationDocumentSides.Front)
			? IdentificationDocumentSides.Back
			: IdentificationDocumentSides.Front;
	}

	/// <summary>
	/// Complete only when both sides were captured within the same current group.
	/// </summary>
	public static bool IsComplete(IReadOnlyList<FortFaceSession> cycles) {
		var sides = CapturedSides(cycles);
		return sides.Contains(IdentificationDocumentSides.Front) && sides.Contains(IdentificationDocumentSides.Back);
	}

	/// <summary>
	/// Counts every cycle requested for the expected side, successful or not, across all groups.
	/// With a limit of 3 and three Front requests, the limit is reached until Front is captured.
	/// </summary>
	public static bool AttemptLimitReached(IReadOnlyList<FortFaceSession> cycles, int limitPerSide) {
		var side = ExpectedSide(cycles);
		return cycles.Count(fs => fs.RequestedDocumentSide == side) >= limitPerSide;
	}

	/// <summary>Parses the FortFace server's document-side name into the shared enum; null if unknown.</summary>
	public static IdentificationDocumentSides? ParseDocumentSide(string? documentSide) {
		// Trimmed and upper-cased, so " front " parses as Front; null input and any other name
		// give null.
		return documentSide?.Trim().ToUpperInvariant() switch {
			"FRONT" => IdentificationDocumentSides.Front,
			"BACK" => IdentificationDocumentSides.Back,
			_ => null
		};
	}

	/// <summary>
	/// The side to show for a cycle. A side recognized by the server wins. Otherwise an
	/// unsuccessful cycle shows the side it was requested for, and a successful one shows none.
	/// </summary>
	public static IdentificationDocumentSides? DisplayedSide(FortFaceSession cycle) {
		// A recognized side always wins, even on a failed cycle.
		return cycle.DocumentSide ?? (cycle.Success ? null : cycle.RequestedDocumentSide);
	}

	/// <summary>
	/// Whether an identify/self-match <c>status</c> (<c>INTERNAL_ERROR</c>, <c>GALLERY_NOT_FOUND</c>,
	/// <c>ENROLL_NOT_FOUND</c>) fails the cycle of a captured front image. Not an error against the back image.
	/// </summary>
	public static bool IdentifyErrorFailsCycle(string? identifyStatus, IdentificationDocumentSides? recognizedSide) {
		// Null or unknown statuses never fail the cycle.
		var status = identifyStatus?.Trim().ToUpperInvariant();
		bool errored = status is "INTERNAL_ERROR" or "ENROLL_NOT_FOUND" or "GALLERY_NOT_FOUND";
		return errored && recognizedSide == IdentificationDocumentSides.Front;
	}

	/// <summary>
	/// Evaluates one stored document-capture cycle: the recognized side, whether the document
	/// was not recognized, whether the image is stored, and the grouping the cycle settles on.
	/// A cycle that recognized a side and carries the server's group id settles on that group;
	/// every other response settles on the group that was sent. The image counts as stored
	/// whenever a response came with image data; the cycle succeeds only when a side was also recognized.
	/// </summary>
	public static FortFaceDocumentCycleOutcome EvaluateDocumentCycle(
		FortFaceServerBackofficeDocumentResponse? documentResponse,
		byte[]? imageData,
		Guid? sentGroupId) {

		// Null when there is no response or the typifier reports no known side.
		var recognizedSide = ParseDocumentSide(documentResponse?.Providers?.Typifier?.DocumentSide);
		// A missing response does not count as unrecognized; only a response without a known side
		// does.
		bool documentNotRecognized = documentResponse != null && recognizedSide == null;
		bool imageStored = documentResponse != null && imageData != null;
		var responseGroupId = documentResponse?.DocumentGroupId;
		// A recognized side with no group id, or an all-zero one, is flagged and falls back to the
		// sent group.
		bool responseGroupIdMissing = recognizedSide != null
			&& (responseGroupId == null || responseGroupId == Guid.Empty);
		return new FortFaceDocumentCycleOutcome(
			recognizedSide,
			documentNotRecognized,
			imageStored,
			recognizedSide != null && imageData != null,
			recognizedSide != null && !responseGroupIdMissing ? responseGroupId : sentGroupId,
			responseGroupIdMissing);
	}

	/// <summary>
	/// Evaluates an identify (or self-match) response: the outcome enum, the matched level
	/// (raised to the reported level on a successful match against a reference) and the success
	/// flag, which an error status clears for a front image.
	/// </summary>
	public static FortFaceDocumentIdentifyOutcome EvaluateIdentify(
		string? identifyStatus, int? matchLevel, bool success, bool hasReference,
		IdentificationDocumentSides? recognizedSide,
		int? currentMatchedLevel) {

		// Status is trimmed and upper-cased, so matching ignores case and surrounding spaces.
		switch (identifyStatus?.Trim().ToUpperInvariant()) {
			case "DONE":
				// The level only rises: with a current level of 70 and a reported 60 it stays 70;
				// without a current level a reported 60 gives 60.
				var done = success && hasReference && matchLevel.HasValue
					? Math.Max(currentMatchedLevel ?? 0, matchLevel.Value)
					: currentMatchedLevel;
				return new FortFaceDocumentIdentifyOutcome(
					FortFaceDocumentIdentifyResults.Done, success, done);
			case "FACE_NOT_FOUND":
				return new FortFaceDocumentIdentifyOutcome(
					FortFaceDocumentIdentifyResults.FaceNotFound, success, currentMatchedLevel);
			case "INTERNAL_ERROR":
			case "ENROLL_NOT_FOUND":
			case "GALLERY_NOT_FOUND":
				// An error status keeps success for a back or unrecognized side and clears it only
				// for a front image.
				bool stillSuccessful = success && !IdentifyErrorFailsCycle(identifyStatus, recognizedSide);
				return new FortFaceDocumentIdentifyOutcome(
					FortFaceDocumentIdentifyResults.ServerError, stillSuccessful, currentMatchedLevel);
			// Null or unrecognized statuses keep the incoming success flag and level.
			default:
				return new FortFaceDocumentIdentifyOutcome(
					FortFaceDocumentIdentifyResults.None, success, currentMatchedLevel);
		}
	}

	/// <summary>
	/// Decodes a base64 image: accepts a data URI and bare base64. Null for empty or malformed input.
	/// </summary>
	public static byte[]? DecodeBase64File(string? content) {
		if (string.IsNullOrEmpty(content)) return null;
		// The data URI prefix is stripped only when a comma follows it; otherwise the whole string
		// is decoded as base64.
		int comma = content.IndexOf(',');
		var encoded = content.StartsWith("data:", StringComparison.OrdinalIgnoreCase) && comma > 0
			? content[(comma + 1)..]
			: content;
		// "data:image/png;base64," with nothing after the comma yields null instead of an empty
		// array.
		if (encoded.Length == 0) return null;
		try {
			return Convert.FromBase64String(encoded);
		} catch (FormatException) {
			return null;
		}
	}
}

/// <summary>Result of evaluating one stored document-capture cycle.</summary>
public record FortFaceDocumentCycleOutcome(
	IdentificationDocumentSides? RecognizedSide,
	bool DocumentNotRecognized,
	bool ImageStored,
	bool Success,
	Guid? DocumentGroupId,
	bool ResponseGroupIdMissing);

/// <summary>Result of evaluating an identify or self-match response.</summary>
public record FortFaceDocumentIdentifyOutcome(
	FortFaceDocumentIdentifyResults Result,
	bool Success,
	int? MatchedLevel);
