/*
 * On the MRZ integrity step, returns -1 when MRZ checking is off, 0 when no MRZ was read or a
 * check digit fails, and 1 when all check digits are valid.
 */
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class MrzChecksumValidationStrategy : FaceTecIdScanValidationStrategy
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

		if (!ctx.MrzData.AllCheckDigitsValid)
		{
			return 0;
		}

		return 1;
	}
}
