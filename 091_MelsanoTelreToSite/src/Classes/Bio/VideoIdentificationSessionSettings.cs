/*
 * Holds the settings for a video identification session, with a default for most values, and turns
 * part of them into a client model. ToModel passes on only Instructions, Steps and Languages. Each
 * step becomes a step model carrying its Message, MinTime and MaxTime. Languages is handed over as
 * the same list reference.
 */
using System;
using System.Collections.Generic;
using Melsano.TelreTo.Site.ClientAppApi.Bio.VideoIdentification;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class VideoIdentificationSessionSettings
{
    public bool Enabled { get; set; }

    /// <summary>
    /// Default size limit is 1024 × 1024 × 15 = 15,728,640 bytes.
    /// </summary>
    public long QualityCheckVideoSizeLimit { get; set; } = 1024 * 1024 * 15;

    public int FramesToProcessCount { get; set; } = 10;

    public int FramesMinValidCount { get; set; } = 6;

    public double FramesAverageLivenessThreshold = 0.7;

    public int FramesExpectedMatchLevel { get; set; } = 4;

    public double FramesAverageNormalizedMatchLevelThreshold = 0.8;

    public bool CaptureIdentificationDocument { get; set; } = true;

    public bool AllowAnyCountryPassportAsIdentificationDocument { get; set; } = true;

    public List<string> AllowedIdentificationDocumentCountries { get; set; }

    public bool RequireNonExpiredIdentificationDocument { get; set; } = true;

    public TimeSpan VideoPlaybackUrlExpiration { get; set; } = TimeSpan.FromHours(2);

    #pragma warning disable 1591
    /// <summary>
    /// Minutes view of VideoPlaybackUrlExpiration, backed by the same TimeSpan. The two-hour
    /// default reads as 120, and setting 90 stores 1 h 30 min.
    /// </summary>
    public double VideoPlaybackUrlExpirationMinutes
    {
        get => VideoPlaybackUrlExpiration.TotalMinutes;
        set => VideoPlaybackUrlExpiration = TimeSpan.FromMinutes(value);
    }
    #pragma warning restore 1591

    public List<string> Languages { get; set; }

    public bool AddTimestampToResultReport { get; set; } = true;

    public string ResultReportTimestampTier { get; set; }

    public List<VideoIdentificationSessionStep> Instructions { get; set; }

    public List<VideoIdentificationSessionStep> Steps { get; set; }

    public bool UseLowQualityFaceMatch { get; set; } = true;

    public bool FramesCheckLiveness2d { get; set; }

    public bool StoreProcessedVideoFrames { get; set; } = true;

    /// <summary>
    /// Instructions and Steps must be non-null before this call, because ConvertAll is called on
    /// each of them directly.
    /// </summary>
    public VideoIdentificationSessionSettingsModel ToModel()
    {
        return new VideoIdentificationSessionSettingsModel
        {
            Instructions = Instructions.ConvertAll(l => l.ToModel()),
            Steps = Steps.ConvertAll(l => l.ToModel()),
            Languages = Languages
        };
    }
}

public class VideoIdentificationSessionStep : InternationalizedMessage
{
    public TimeSpan? MinTime { get; set; }

    public TimeSpan? MaxTime { get; set; }

    public VideoIdentificationSessionStepModel ToModel()
    {
        return new VideoIdentificationSessionStepModel
        {
            Message = Message,
            MinTime = MinTime,
            MaxTime = MaxTime
        };
    }
}
