/*
 * Configuration for video identification sessions: playback link lifetime, the instructions and
 * timed steps shown to the user, frame sampling and match thresholds, report options, and the
 * nested ID scan settings. ToModel copies only the instructions, steps, languages and recording
 * file type into the client model. The thresholds and storage options are not included in that
 * model.
 */
using Melsano.TelreTo.Site.ClientAppApi.Bio.VideoIdentification;

namespace Melsano.TelreTo.Site.Classes.Bio.Settings;

public class VideoIdentificationSessionSettings
{
	public bool Enabled { get; set; }
	public TimeSpan VideoPlaybackUrlExpiration { get; set; } = TimeSpan.FromHours(2);

	/// <summary>
	/// This is a minutes view of VideoPlaybackUrlExpiration, and both read and write one value. For
	/// example, setting 90 stores 1 h 30 min, and the 2-hour default reads as 120.
	/// </summary>
	public double VideoPlaybackUrlExpirationMinutes {
		get => this.VideoPlaybackUrlExpiration.TotalMinutes; 
		set => this.VideoPlaybackUrlExpiration = TimeSpan.FromMinutes(value); 
	}
	public List<VideoIdentificationSessionStep> Instructions { get; set; }
	public List<VideoIdentificationSessionStep> Steps { get; set; }
	public List<string> Languages { get; set; }

	public bool UseLowQualityFaceMatch { get; set; } = true;
	public int FramesExpectedMatchLevel { get; set; } = 4;
	public double FramesAverageLivenessThreshold = 0.7;
	public double FramesAverageNormalizedMatchLevelThreshold = 0.8;
	public int FramesToProcessCount { get; set; } = 10;
	public int FramesMinValidCount { get; set; } = 6;

	public bool CaptureIdentificationDocument { get; set; } = true;

	public bool AddTimestampToResultReport { get; set; } = true;
	public string ResultReportTimestampTier { get; set; }
	public bool StoreProcessedVideoFrames { get; set; } = true;
	public bool FramesCheckLiveness2d { get; set; }
	public string ForceRecordingFileType { get; set; }
	/// <summary>
	/// 15728640 bytes is 15 × 1024 × 1024.
	/// </summary>
	public long QualityCheckVideoSizeLimit { get; set; } = 15728640; // 15 MB

	/// <summary>
	/// FaceTec ID scan validation.
	/// </summary>
	public FaceTecIdScanSettings FaceTecIdScan { get; set; } = new();

	/// <summary>
	/// Instructions and Steps must be non-null because ConvertAll is called on them directly, while
	/// Languages is passed through as is, including null.
	/// </summary>
	public ClientAppApi.Bio.VideoIdentification.VideoIdentificationSessionSettingsModel ToModel() => new() {
		Instructions = this.Instructions.ConvertAll(l => l.ToModel()),
		Steps = this.Steps.ConvertAll(l => l.ToModel()),
		Languages = this.Languages,
		ForceRecordingFileType = this.ForceRecordingFileType
	};
}

/// <summary>
/// A timed step made of the inherited message plus optional minimum and maximum durations, copied
/// one to one into the client model.
/// </summary>
public class VideoIdentificationSessionStep : DynamicI18nMessage
{
	public TimeSpan? MinTime { get; set; }
	public TimeSpan? MaxTime { get; set; }

	public VideoIdentificationSessionStepModel ToModel() => new() {
		Message = this.Message,
		MinTime = this.MinTime,
		MaxTime = this.MaxTime
	};
}
