/*
 * Scores the front template step 1 when fields were read with a non-blank name and ID number; the
 * static FrontFieldsLegible check is public so other code can call it directly.
 */
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class FrontFieldsLegibilityStrategy : FaceTecIdScanValidationStrategy
{
	public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps
	{
		get
		{
			return new[] { FaceTecIdScanValidationSteps.FrontTemplateMatching }.AsReadOnly();
		}
	}

	public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
	{
		if (!FrontFieldsLegible(ctx))
		{
			return 0;
		}
		return 1;
	}

	public static bool FrontFieldsLegible(FaceTecIdScanValidationContext ctx)
	{
		// LastName is used only when FullName is null, so a blank but non-null FullName fails even
		// when LastName is filled.
		return ctx.CurrentFields != null &&
			!string.IsNullOrWhiteSpace(ctx.CurrentFields.FullName ?? ctx.CurrentFields.LastName) &&
			!string.IsNullOrWhiteSpace(ctx.CurrentFields.IdNumber);
	}
}
