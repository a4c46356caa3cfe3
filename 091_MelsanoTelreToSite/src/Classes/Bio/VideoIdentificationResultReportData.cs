/*
 * Data shapes for a video identification result report: the session, the captured face, the
 * captured document with per-side and per-step ID scan validation outcomes, and the recorded video
 * with sampled frame results. The objects nest from VideoIdentificationResultReportData down to
 * single steps and frames.
 */
using Melsano.TelreTo.Site.Entities;
using System.Text.Json.Serialization;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class VideoIdentificationResultReportData
{
	public VideoIdentificationSession Session { get; set; }
	public CapturedFaceResultReportData CapturedFace { get; set; }
	public CapturedDocumentResultReportData CapturedDocument { get; set; }
	public RecordedVideoReportData RecordedVideo { get; set; }
	public bool AddTimestampSpacing { get; set; }
}

public class CapturedDocumentResultReportData
{
	public Api.IdentificationDocumentProviders Provider { get; set; }
	public LoadedIdentificationDocumentReference Parts { get; set; }
	public int? MatchLevel { get; set; }
	public IdScanValidationReportData Validation { get; set; }
}

public class IdScanValidationReportData
{
	public IdScanSideValidationReportData Front { get; set; }
	public IdScanSideValidationReportData Back { get; set; }
}

public class IdScanSideValidationReportData
{
	public List<IdScanStepValidationReportData> Steps { get; set; } = [];
}

public class IdScanStepValidationReportData
{
	public FaceTecIdScanValidationSteps Step { get; set; }
	public bool Passed { get; set; }
	/// <summary>
	/// Waived is separate from Passed, so a step can be recorded as not passed yet waived.
	/// </summary>
	public bool Waived { get; set; }
}

public class CapturedFaceResultReportData
{
	public Api.FaceCaptureProviders Provider { get; set; }
	public Api.BlobModel Image { get; set; }
	public bool Success { get; set; }
	public Guid SessionId { get; set; }
}

/// <summary>
/// Adds the frame thresholds next to the average liveness and per-frame results, so each measured
/// value is serialized together with the limit it is compared against.
/// </summary>
public class RecordedVideoReportData : Api.Bio.VideoIdentifications.VideoIdentificationRecordingInfo
{
	[JsonInclude]
	public double? FramesAverageLiveness { get; set; }
	[JsonInclude]
	public int FramesExpectedMatchLevel { get; set; }
	[JsonInclude]
	public double FramesAverageLivenessThreshold { get; set; }
	[JsonInclude]
	public double FramesAverageNormalizedMatchLevelThreshold { get; set; }

	[JsonInclude]
	public List<ProcessedFrameReportData> Frames { get; set; }
}

public class ProcessedFrameReportData
{
	/// <summary>
	/// Both results are nullable, so a frame can carry either one, both, or neither.
	/// </summary>
	public bool? Liveness2dPass { get; set; }
	public int? MatchLevel { get; set; }
	public Api.BlobModel Image { get; set; }
}
