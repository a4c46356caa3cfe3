/*
 * On the MRZ step, returns -1 when MRZ checking is off and 0 when no MRZ was read. Otherwise it
 * returns 1 or 0 as MrzNameCorroborationMatcher.Matches decides for the MRZ data, the front's
 * chosen fields and the settings.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class ExpectedMrzNameValidationStrategy : FaceTecIdScanValidationStrategy
{
	public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps
	{
		get
		{
			return new[] { FaceTecIdScanValidationSteps.MrzCorroboration }.AsReadOnly();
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

		if (!MrzNameCorroborationMatcher.Matches(ctx.MrzData, ctx.FrontChosenFields, ctx.Settings))
		{
			return 0;
		}

		return 1;
	}
}
