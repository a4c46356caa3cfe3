using Melsano.TelreTo.Site.Classes;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;

/// <summary>
/// The item an analyst holds: the analysis, its validation and, unless only identity and timing
/// are asked for, the two faces to compare.
/// </summary>
public class BioManualValidationItemModel
{
	public Guid AnalysisId { get; set; }
	public Guid ValidationId { get; set; }
	public Guid SubscriptionId { get; set; }
	public BioManualValidationRoles Role { get; set; }
	public DateTimeOffset DateEnqueued { get; set; }
	public TimeSpan RemainingTime { get; set; }
	public string ReferenceImageUrl { get; set; }
	public string ProbeImageUrl { get; set; }
	public SimilarityLevels? SimilarityLevel { get; set; }
	/// <summary>
	/// The validation's earlier analyses, shown to managers only.
	/// </summary>
	public List<BioManualValidationPreviousAnalysisModel> PreviousAnalyses { get; set; }
}

/// <summary>
/// An earlier analysis of the validation a manager resolves; the author only when
/// ShowVerdictAuthorsToManagers is on.
/// </summary>
public class BioManualValidationPreviousAnalysisModel
{
	public BioManualValidationRoles Role { get; set; }
	public int? Slot { get; set; }
	public BioManualValidationAnalysisOutcomes? Outcome { get; set; }
	public DateTimeOffset? DateEnded { get; set; }
	public Guid? AnalystUserId { get; set; }
	public string AnalystName { get; set; }
}

public class BioManualValidationClosedItemModel
{
	public BioManualValidationClosedReasons Reason { get; set; }
}

public class BioManualValidationHeartbeatModel
{
	public BioManualValidationAnalystStatuses AnalystStatus { get; set; }
	public BioManualValidationItemModel Current { get; set; }
	/// <summary>
	/// Why the item the client still shows was closed, when it was.
	/// </summary>
	public BioManualValidationClosedItemModel CurrentClosed { get; set; }
}

public class BioManualValidationHeartbeatRequest
{
	public Guid? CurrentAnalysisId { get; set; }
}

public class BioManualValidationVerdictRequest
{
	public BioManualValidationAnalysisOutcomes Verdict { get; set; }
}

public class BioManualValidationAnalystStatusRequest
{
	public BioManualValidationAnalystStatuses Status { get; set; }
}
