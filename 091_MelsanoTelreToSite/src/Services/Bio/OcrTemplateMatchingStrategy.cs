/*
 * Scores the front and back template-matching steps 1 only when the attempt reports
 * DidMatchIDScanToOCRTemplate as true; false and null both score 0.
 */
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class OcrTemplateMatchingStrategy : FaceTecIdScanValidationStrategy
{
	public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps
	{
		get
		{
			return new[]
			{
				FaceTecIdScanValidationSteps.FrontTemplateMatching,
				FaceTecIdScanValidationSteps.BackTemplateMatching
			}.AsReadOnly();
		}
	}

	public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
	{
		if (ctx.AttemptData.DidMatchIDScanToOCRTemplate != true)
		{
			return 0;
		}
		return 1;
	}
}
