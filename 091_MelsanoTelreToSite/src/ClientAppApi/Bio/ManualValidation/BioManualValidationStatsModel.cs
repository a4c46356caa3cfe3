using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.ClientAppApi.SearchParams;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;

public class BioManualValidationStatsSearchParams
{
	public DateTimeOffset? StartDate { get; set; }
	public DateTimeOffset? EndDate { get; set; }
}

/// <summary>
/// A period (StartDate, EndDate) paged by Offset and Limit.
/// </summary>
public class BioManualValidationAnalystListSearchParams : PaginatedSearchByDateParams
{
}

public class BioManualValidationStatsModel
{
	public List<BioManualValidationAnalystStatsModel> Analysts { get; set; }
	public List<BioManualValidationAnalystStatsModel> Managers { get; set; }
	public BioManualValidationProcessStatsModel Process { get; set; }
}

/// <summary>
/// One analyst's finished analyses in one role, counted by outcome.
/// </summary>
public class BioManualValidationAnalystStatsModel
{
	public Guid AnalystId { get; set; }
	public Guid UserId { get; set; }
	public BioManualValidationAnalystStatuses Status { get; set; }
	public int Approved { get; set; }
	public int Rejected { get; set; }
	public int NotSure { get; set; }
	public int NoResponse { get; set; }
	public int Paused { get; set; }
	public int Cancelled { get; set; }
	/// <summary>
	/// Average of the real verdicts only; null when there is none.
	/// </summary>
	public double? AverageResponseTimeMs { get; set; }
}

/// <summary>
/// The validations resolved in the period, counted by final status.
/// </summary>
public class BioManualValidationProcessStatsModel
{
	public int Approved { get; set; }
	public int Rejected { get; set; }
	public int Expired { get; set; }
	public int Abandoned { get; set; }
	/// <summary>
	/// How many of the resolved validations went through a conflict.
	/// </summary>
	public int Conflicted { get; set; }
	/// <summary>
	/// Average time from enqueue to resolution; null when none was resolved.
	/// </summary>
	public double? AverageTimeInQueueMs { get; set; }
}

public class BioManualValidationLatestAnalysisModel
{
	public Guid Id { get; set; }
	public Guid AnalystId { get; set; }
	public Guid UserId { get; set; }
	public Guid SubscriptionId { get; set; }
	public Guid BioSessionId { get; set; }
	public DateTimeOffset DateStarted { get; set; }
	public DateTimeOffset DateEnded { get; set; }
	public BioManualValidationRoles Role { get; set; }
	public BioManualValidationAnalysisOutcomes Outcome { get; set; }
	public TimeSpan Duration { get; set; }
	public int? Slot { get; set; }
}

public class BioManualValidationAnalystAnalysisModel
{
	public Guid Id { get; set; }
	public Guid SubscriptionId { get; set; }
	public Guid BioSessionId { get; set; }
	public DateTimeOffset DateStarted { get; set; }
	public DateTimeOffset DateEnded { get; set; }
	public BioManualValidationRoles Role { get; set; }
	public BioManualValidationAnalysisOutcomes Outcome { get; set; }
	public TimeSpan Duration { get; set; }
	public int? Slot { get; set; }
}

public class BioManualValidationAnalystDetailsModel
{
	public Guid AnalystId { get; set; }
	public Guid UserId { get; set; }
	public BioManualValidationAnalystStatuses Status { get; set; }
	public DateTimeOffset DateStatusChanged { get; set; }
	public List<BioManualValidationRoles> Roles { get; set; }
	/// <summary>
	/// Null when the analyst finished no analysis in that role in the period.
	/// </summary>
	public BioManualValidationAnalystStatsModel AsAnalyst { get; set; }
	public BioManualValidationAnalystStatsModel AsManager { get; set; }
}

public class BioManualValidationAnalystStatusChangeModel
{
	public Guid Id { get; set; }
	public DateTimeOffset Date { get; set; }
	public BioManualValidationAnalystStatuses? FromStatus { get; set; }
	public BioManualValidationAnalystStatuses ToStatus { get; set; }
	public BioManualValidationAnalystStatusChangeReasons Reason { get; set; }
}
