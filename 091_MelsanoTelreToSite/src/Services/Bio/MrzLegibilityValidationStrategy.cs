/*
 * Scores the MRZ 1 only when it has a non-empty document number, at least one first name and at
 * least one last name. It returns -1 when MRZ checking is off, and 0 for a missing MRZ or any
 * missing part.
 */
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class MrzLegibilityValidationStrategy : FaceTecIdScanValidationStrategy
{
	public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps
	{
		get
		{
			return new[] { FaceTecIdScanValidationSteps.MrzIntegrity }.AsReadOnly();
		}
	}

	public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
	{
		if (!ctx.ShouldCheckMrz)
		{
			return -1;
		}

		if (ctx.MrzData == null)
		{
			return 0;
		}

		if (string.IsNullOrEmpty(ctx.MrzData.DocumentNumber))
		{
			return 0;
		}

		if (ctx.MrzData.FirstNames.Count == 0)
		{
			return 0;
		}

		if (ctx.MrzData.LastNames.Count == 0)
		{
			return 0;
		}

		return 1;
	}
}
