/*
 * Dashboard-side models for bio sessions: search filters for sessions and subjects, and a
 * client-app view of a video identification session. The view extends the base session model with
 * frame analysis values and a nested summary of the identification document capture. Both search
 * types inherit paging and date-range filtering from PaginatedSearchByDateParams.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard;

public class BioIdentificationDocumentCaptureSummaryModel
{
    public string ExpectedIdCaptureDocumentType { get; set; }

    public string ExpectedIdCaptureDocumentNumber { get; set; }

    public bool? AllowIdCaptureValidationSkips { get; set; }

    /// <summary>
    /// The minimum and matched face-to-document levels are both nullable ints, so either may be
    /// absent on its own.
    /// </summary>
    public int? MatchFaceToDocumentMinLevel { get; set; }
    public int? MatchFaceToDocumentMatchedLevel { get; set; }

    public bool IdScanComplete { get; set; }
    public IdentificationDocumentCaptureVerdicts Verdict { get; set; }
    public int FrontAttemptCount { get; set; }
    public int BackAttemptCount { get; set; }
    /// <summary>
    /// A list, so the same failure value can appear more than once.
    /// </summary>
    public List<FaceTecIdScanFailures> RejectionReasons { get; set; }
}

public class BioSessionSearchParams : PaginatedSearchByDateParams
{
    public string SubjectIdentifier { get; set; }
    public BioSessionTypes? SessionType { get; set; }
}

public class BioSubjectSearchParams : PaginatedSearchByDateParams
{
    public string SubjectIdentifier { get; set; }
}

/// <summary>
/// Adds frame analysis to the inherited session model. The check flag, expected match level and
/// both average thresholds are non-nullable, so they always serialize with a value. The analyzed
/// count and the measured averages are nullable and can be left out for a session with no frame
/// results.
/// </summary>
public class BioVideoIdentificationSessionClientAppModel : BioVideoIdentificationSessionModel
{
    public bool FramesCheckLiveness2d { get; set; }
    public int FramesExpectedMatchLevel { get; set; }
    public double FramesAverageLivenessThreshold { get; set; }
    public double FramesAverageNormalizedMatchLevelThreshold { get; set; }
    public int? FramesAnalyzedCount { get; set; }
    public double? FramesAverageMatchLevel { get; set; }
    public double? FramesAverageNormalizedMatchLevel { get; set; }
    public double? FramesAverageLiveness { get; set; }
    public BioIdentificationDocumentCaptureSummaryModel IdCaptureSummary { get; set; }
}
