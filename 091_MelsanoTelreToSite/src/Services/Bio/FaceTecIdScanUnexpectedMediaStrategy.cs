using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

/// <summary>
/// Always returns -1 for the back media-integrity step, so this strategy never raises or lowers
/// that step's score by its own check.
/// </summary>
public class FaceTecIdScanUnexpectedMediaStrategy : FaceTecIdScanValidationStrategy
{
	public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps
	{
		get
		{
			// Typically this strategy is assigned to a step that is encountered only
			// in edge cases, such as when got a backside capture for a document that
			// should have been one-sided according to its country/type.
			// The step wouldn't execute unless the condition happened, but we are
			// explicitly assigning it so that it doesn't depend on that.
			return new[]
			{
				FaceTecIdScanValidationSteps.BackMediaIntegrity,
			};
		}
	}

	public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
	{
		return -1;
	}
}
