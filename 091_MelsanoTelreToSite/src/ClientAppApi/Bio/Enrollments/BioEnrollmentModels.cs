/*
 * Models for batch enrollment of bio subjects. A create request points at an uploaded file and
 * returns the new batch id. The batch model extends the summary with agent, abort reason, file
 * digest and length, option flags, per-entry counts and CSV report status. Each entry model
 * records one file's path, subject identifier and processing outcome, and a settings model lists
 * the allowed subject identifier formats.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Enrollments;

/// <summary>
/// One entry of a batch. A null DateProcessed goes with an unprocessed entry. Failure, ErrorCode,
/// FailureDetails and the enrollment fields are all nullable, so each is absent when it does not
/// apply.
/// </summary>
public class BioEnrollmentBatchEntryModel
{
    public Guid Id { get; set; }

    public DateTimeOffset? DateProcessed { get; set; }

    public string Path { get; set; }

    public string ContentType { get; set; }

    public string SubjectIdentifier { get; set; }

    public long Length { get; set; }

    public DateTimeOffset DateModified { get; set; }

    public BioEnrollmentBatchEntryFailures? Failure { get; set; }

    public ErrorCodesV2? ErrorCode { get; set; }
    public string FailureDetails { get; set; }

    public Guid? EnrolledSubjectId { get; set; }
    public BioEnrollmentFailures? EnrollmentFailure { get; set; }
    public Guid? EnrollmentId { get; set; }
}

/// <summary>
/// Inherits Id, DateCreated, FileName, State and SubscriptionId from BioEnrollmentBatchSummary. The
/// listing type and this detail type therefore share those fields.
/// </summary>
public class BioEnrollmentBatchModel : BioEnrollmentBatchSummary
{
    public Guid AgentId { get; set; }

    public BioEnrollmentBatchAbortReasons? AbortReason { get; set; }

    public string FileDigest { get; set; }

    public long FileLength { get; set; }

    public bool OverrideIfAlreadyEnrolled { get; set; }
    public bool CheckLiveness2d { get; set; }

    public DateTimeOffset? DateEnded { get; set; }

    public BioEnrollmentBatchEntryCountsModel EntryCounts { get; set; }

    /// <summary>
    /// The three report fields are independent. A blob id may be present while a new generation is
    /// also flagged in progress.
    /// </summary>
    public Guid? CsvReportBlobId { get; set; }
    public DateTimeOffset? CsvReportBlobDate { get; set; }
    public bool CsvReportGenerationInProgress { get; set; }
}

public class BioEnrollmentBatchEntryCountsModel
{
    public int Total { get; set; }
    public int Processed { get; set; }
    public int Successful { get; set; }
}

public class BioEnrollmentBatchSearchParams : PaginatedSearchByDateParams
{
    public string FileName { get; set; }
}

public class BioEnrollmentBatchSummary
{
    public Guid Id { get; set; }
    public DateTimeOffset DateCreated { get; set; }
    public string FileName { get; set; }
    public BioEnrollmentBatchStates State { get; set; }
    public Guid SubscriptionId { get; set; }
}

public class CreateBioEnrollmentBatchRequest
{
    /// <summary>
    /// With model validation active, a request whose File is missing fails the Required check
    /// before any handler uses it.
    /// </summary>
    [Required]
    public FileReferenceModel File { get; set; }

    /// <summary>
    /// Named DangerousOverrideIfAlreadyEnrolled on the request, while the batch model exposes a
    /// field named OverrideIfAlreadyEnrolled.
    /// </summary>
    public bool DangerousOverrideIfAlreadyEnrolled { get; set; }
    public bool CheckLiveness2d { get; set; }
}

public class CreateBioEnrollmentBatchResponse
{
    public Guid BatchId { get; set; }
}

public class EnrollmentBatchesSettingsModel
{
    /// <summary>
    /// A HashSet, so a format listed twice in input is held once.
    /// </summary>
    public HashSet<BioSubjectIdentifierFormats> AllowedBioSubjectIdentifierFormats { get; set; }
}
