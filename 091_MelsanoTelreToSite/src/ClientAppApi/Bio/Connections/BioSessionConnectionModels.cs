/*
 * Request and response shapes for a client's connection to a bio session. The client starts with a
 * ticket and platform, then gets back the session identity, type, provider choices, timing cycles
 * and page settings. While connected it sends log events and state strings and reads a status
 * model. It ends with a finish request that can carry an abort reason. Apart from two derived
 * values, SessionTypePath and GetLogLevel, the types here only hold data.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Bio.VideoIdentification;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Connections;

public class BioSessionConnectionFinishRequest
{
    public BioSessionAbortReasons? AbortReason { get; set; }
}

public class BioSessionConnectionInitializationRequest
{
    public string Ticket { get; set; }

    public BioSessionPlatforms Platform { get; set; }
}

public class BioSessionConnectionInitializationResponse
{
    public bool SessionEnded { get; set; }
    public string ReturnUrl { get; set; }
    public Guid SessionId { get; set; }
    public BioSessionConnectionTypes Type { get; set; }
    public BioSessionTypes SessionType { get; set; }

    /// <summary>
    /// Computed and never serialized back in. It maps each of the six listed session types to a
    /// lowercase, hyphenated path segment. For example, VideoIdentification gives
    /// "video-identification" and IdCapture gives "id-capture". Any other SessionType value falls
    /// to the discard arm and yields null, so a session type without an arm here has no path.
    /// </summary>
    public string SessionTypePath => SessionType switch
    {
        BioSessionTypes.Liveness => "liveness",
        BioSessionTypes.Enrollment => "enrollment",
        BioSessionTypes.Authentication => "authentication",
        BioSessionTypes.Identification => "identification",
        BioSessionTypes.VideoIdentification => "video-identification",
        BioSessionTypes.IdCapture => "id-capture",
        _ => null
    };

    public string TrustedOrigin { get; set; }

    public bool? MatchFaceToDocument { get; set; }
    public FaceLivenessProviders? FaceLivenessProvider { get; set; }
    public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
    public BioSessionPlatformPreferences PlatformPreference { get; set; }

    public TimeSpan PollCycle { get; set; }
    public TimeSpan PingCycle { get; set; }
    public TimeSpan MaxPingAge { get; set; }
    public TimeSpan MaxQrCodeAge { get; set; }
    public string SessionState { get; set; }
    public VideoIdentificationSessionSettingsModel VideoIdentificationSettings { get; set; }

    public Guid SubId { get; set; }
    public int Sav { get; set; }
    public int? LogLevel { get; set; }

    public string FortFaceSdkVersion { get; set; }
    public BioSessionPageSettings PageSettings { get; set; }
    public BioSessionGeolocationSettings GeolocationSettings { get; set; }
}

public class BioSessionConnectionLogRequest
{
    // enum of possible events
    public BioSessionConnectionLogEvents Event { get; set; }

    public string Details { get; set; }
}

public static class BioSessionConnectionLogEventsExtensions
{
    /// <summary>
    /// Only DebugMessage maps to LogLevel.Debug. Every other event value, including any not named
    /// in this method, is logged at Warning. A new low-severity event would therefore be raised to
    /// Warning unless it gets its own arm here.
    /// </summary>
    public static LogLevel GetLogLevel(this BioSessionConnectionLogEvents e)
    {
        return e == BioSessionConnectionLogEvents.DebugMessage
            ? LogLevel.Debug
            : LogLevel.Warning;
    }
}

public class BioSessionConnectionStateModel
{
    public string State { get; set; }
}

public class BioSessionConnectionStatusModel
{
    public string CompleteTicket { get; set; }
    public bool SessionFailed { get; set; }
    public BioSessionConnectionTypes ConnectionType { get; set; }
    public BioSessionAbortReasons? AbortReason { get; set; }

    /// <summary>
    /// Both ping ages are nullable TimeSpans, so a status can carry a value for one processor and
    /// none for the other.
    /// </summary>
    public TimeSpan? MainProcessorLastPingAge { get; set; }

    public TimeSpan? AuxiliaryProcessorLastPingAge { get; set; }

    public bool? VideoProcessed { get; set; }
    public bool? VideoQualityCheckPass { get; set; }
    /// <summary>
    /// The nullable flags and this nested model are separate fields, so each can be filled or left
    /// null on its own.
    /// </summary>
    public FaceTecIdScanStatusModel LastIdScanAttemptStatus { get; set; }
    public bool? IdScanComplete { get; set; }
    public VideoIdentificationQualityCheckFailures? VideoQualityCheckFailure { get; set; }

    /// <summary>
    /// While the session waits for its manual validation: the estimated time left, when one can be made.
    /// </summary>
    public TimeSpan? ManualValidationEstimatedWait { get; set; }
}
