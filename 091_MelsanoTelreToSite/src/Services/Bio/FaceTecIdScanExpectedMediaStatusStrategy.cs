/*
 * For front and back media integrity, scores 1 only when the attempt's ExpectedMediaStatus is
 * LIKELY_PHYSICAL_ID.
 */
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class FaceTecIdScanExpectedMediaStatusStrategy : FaceTecIdScanValidationStrategy
{
	public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps
	{
		get
		{
			return new[]
			{
				FaceTecIdScanValidationSteps.FrontMediaIntegrity,
				FaceTecIdScanValidationSteps.BackMediaIntegrity
			}.AsReadOnly();
		}
	}

	public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
	{
		if (ctx.AttemptData.ExpectedMediaStatus == FaceTecV10DigitalSpoofStatus.LIKELY_PHYSICAL_ID)
		{
			return 1;
		}
		// For any other status, when the context allows skips for UX, this adds
		// ExpectedMediaStatus to the context's skipped list and returns -1; without that allowance
		// it scores 0.
		if (ctx.AllowStrategySkipsForUxImprovement)
		{
			ctx.SkippedValidationStrategiesToImproveUX.Add(FaceTecIdScanValidationStrategies.ExpectedMediaStatus);
			return -1;
		}
		return 0;
	}
}
