using Melsano.TelreTo.Site.Classes;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.ManualValidation;

/// <summary>
/// A session's manual validation on the session page; image URLs only with sensitive data.
/// </summary>
public class BioSessionManualValidationModel
{
	public Guid Id { get; set; }
	public BioManualValidationStatuses Status { get; set; }
	public DateTimeOffset DateEnqueued { get; set; }
	public DateTimeOffset? DateResolved { get; set; }
	public TimeSpan? TimeInQueue { get; set; }
	public string ReferenceImageUrl { get; set; }
	public string CapturedImageUrl { get; set; }
	public List<BioSessionManualValidationAnalysisModel> Analyses { get; set; }
}

public class BioSessionManualValidationAnalysisModel
{
	public Guid Id { get; set; }
	public Guid AnalystUserId { get; set; }
	/// <summary>
	/// Only for callers who may view users.
	/// </summary>
	public string AnalystName { get; set; }
	public BioManualValidationRoles Role { get; set; }
	public int? Slot { get; set; }
	public DateTimeOffset DateStarted { get; set; }
	public DateTimeOffset? DateEnded { get; set; }
	public TimeSpan? Duration { get; set; }
	public BioManualValidationAnalysisOutcomes? Outcome { get; set; }
}
