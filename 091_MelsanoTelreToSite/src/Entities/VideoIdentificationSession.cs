/*
 * Extends the BioSession entity with the columns of a video identification: failure codes, ID scan
 * state, the recorded and raw video references, and the averaged frame results with their
 * thresholds. Enums are stored as EnumEncoding codes and the expected ID capture parameters as
 * JSON, each converted on every get and set. The failure codes follow two conventions: FailureCode
 * and QualityCheckFailureCode store an empty string for none, while the provider and ID scan codes
 * store null.
 */
#nullable disable

using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.Spa.Engine;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities;

/// <summary>
/// A video identification: a recorded video whose frames are checked for liveness and matched
/// against the captured identification document (columns as the Postgres migrations have them).
/// </summary>
public class VideoIdentificationSession : BioSession, IFaceLivenessSession
{
	/// <summary>
	/// Fixed for this subclass; there is no setter, so it cannot vary per instance.
	/// </summary>
	public override BioSessionTypes Type => BioSessionTypes.VideoIdentification;

	[NotMapped]
	public FaceLivenessProviders? FaceLivenessProvider { get; set; }

	[MaxLength(8)]
	[Column("FaceLivenessProviderCode")]
	public string FaceLivenessProviderCode
	{
		get => FaceLivenessProvider.HasValue ? EnumEncoding.GetCode(FaceLivenessProvider.Value) : null;
		set => FaceLivenessProvider = value == null ? null : EnumEncoding.GetValue<FaceLivenessProviders>(value);
	}

	[NotMapped]
	public VideoIdentificationFailures? Failure { get; set; }

	[Required]
	[MaxLength(8)]
	[Column("VideoIdentificationFailureCode")]
	public string FailureCode
	{
		// The column is required, so no failure is written as an empty string instead of null.
		get => Failure.HasValue ? EnumEncoding.GetCode(Failure.Value) : string.Empty;
		// Empty or whitespace reads back as no failure, and codes are trimmed first, so a value
		// padded with trailing spaces still decodes.
		set => Failure = string.IsNullOrWhiteSpace(value) ? null : EnumEncoding.GetValue<VideoIdentificationFailures>(value.Trim());
	}

	[NotMapped]
	public VideoIdentificationQualityCheckFailures? QualityCheckFailure { get; set; }

	[Required]
	[MaxLength(5)]
	[Column("VideoQualityCheckFailureCode")]
	public string QualityCheckFailureCode
	{
		get => QualityCheckFailure.HasValue ? EnumEncoding.GetCode(QualityCheckFailure.Value) : string.Empty;
		set => QualityCheckFailure = string.IsNullOrWhiteSpace(value) ? null : EnumEncoding.GetValue<VideoIdentificationQualityCheckFailures>(value.Trim());
	}

	/// <summary>
	/// QualityCheckVideoId is the foreign key of QualityCheckVideo by EF naming convention.
	/// </summary>
	public Guid? QualityCheckVideoId { get; set; }
	public BioSessionDataBlob QualityCheckVideo { get; set; }

	public bool IdScanComplete { get; set; }

	[NotMapped]
	public VideoIdentificationIdScanFailures? IdScanFailure { get; set; }

	[MaxLength(8)]
	public string IdScanFailureCode
	{
		get => IdScanFailure.HasValue ? EnumEncoding.GetCode(IdScanFailure.Value) : null;
		set => IdScanFailure = string.IsNullOrWhiteSpace(value) ? null : EnumEncoding.GetValue<VideoIdentificationIdScanFailures>(value.Trim());
	}

	/// <summary>
	/// Null means the subscription's default.
	/// </summary>
	public bool? AllowIdCaptureValidationSkips { get; set; }

	[NotMapped]
	public IdentificationDocumentParams ExpectedIdCaptureParams { get; set; }

	[MaxLength(1024)]
	public string ExpectedIdCaptureParamsJson
	{
		get => ExpectedIdCaptureParams == null ? null : JsonConvert.SerializeObject(ExpectedIdCaptureParams);
		// Null or empty JSON both mean no expected parameters; the serialized form must fit in
		// 1024 characters.
		set => ExpectedIdCaptureParams = string.IsNullOrEmpty(value) ? null : JsonConvert.DeserializeObject<IdentificationDocumentParams>(value);
	}

	public bool RecordedVideo { get; set; }
	public int RecordedVideoVersion { get; set; }
	public Guid? RecordedVideoId { get; set; }
	[MaxLength(50)]
	public string RecordedVideoContentType { get; set; }
	[MaxLength(64)]
	public string RecordedVideoDigest { get; set; }
	public int? RecordedVideoLength { get; set; }
	public long? RecordedVideoDurationMillis { get; set; }
	public Guid? RecordedVideoRawId { get; set; }
	[MaxLength(50)]
	public string RecordedVideoRawContentType { get; set; }

	/// <summary>
	/// An unset date is stored as the minimum value, as the other session dates.
	/// </summary>
	[NotMapped]
	public DateTimeOffset? DateVideoProcessed { get; set; }

	public DateTime DateVideoProcessedUtc
	{
		// The setter treats DateTime.MinValue as unset, which VideoProcessed then reports as
		// false.
		get => DateVideoProcessed?.UtcDateTime ?? default;
		set => DateVideoProcessed = value == default ? null : new DateTimeOffset(value, TimeSpan.Zero);
	}

	[NotMapped]
	public bool VideoProcessed => DateVideoProcessed != null;

	/// <summary>
	/// The four non-nullable Frames fields hold settings; the nullable ones hold results and may be
	/// null.
	/// </summary>
	public bool FramesCheckLiveness2d { get; set; }
	public int FramesExpectedMatchLevel { get; set; }
	public double FramesAverageLivenessThreshold { get; set; }
	public double FramesAverageNormalizedMatchLevelThreshold { get; set; }
	public int? FramesAnalyzedCount { get; set; }
	public double? FramesAverageLiveness { get; set; }
	public double? FramesAverageMatchLevel { get; set; }
	public double? FramesAverageNormalizedMatchLevel { get; set; }
}
