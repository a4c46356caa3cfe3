/*
 * Scores the front step 1 when the bio session's face-to-document match level reaches the minimum,
 * and 0 when the level is below it or was never recorded.
 */
using Melsano.TelreTo.Site.Classes;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class FaceToDocumentMatchLevelValidationStrategy : FaceTecIdScanValidationStrategy
{
	public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps
	{
		get
		{
			return new[] { FaceTecIdScanValidationSteps.FrontCorroboration }.AsReadOnly();
		}
	}

	public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
	{
		int? matchedLevel = ctx.BioSession.MatchFaceToDocumentMatchedLevel;
		// The subscription's own minimum takes precedence over the bio configuration's; for
		// example, level 3 against a subscription minimum of 4 scores 0.
		var minMatchLevel = ctx.Subscription.DocumentFaceMatch3d2dMinMatchLevel ??
			ctx.BioConfig.DocumentFaceMatch3d2dMinMatchLevel;
		if (matchedLevel == null || matchedLevel < minMatchLevel)
		{
			return 0;
		}
		return 1;
	}
}
