/*
 * On the MRZ step, compares the MRZ date of birth with the front's chosen one by counting equal
 * digits position by position, and scores 1 when that count reaches
 * Settings.MrzDateOfBirthMinMatchingDigits.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Melsano.TelreTo.Site.Services.Bio;

public class ExpectedMrzDateOfBirthValidationStrategy : FaceTecIdScanValidationStrategy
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

		// FrontChosenFields must be set at this point; a missing date on either side returns -1,
		// unlike a missing MRZ, which returns 0.
		var frontDob = ctx.FrontChosenFields.DateOfBirth;
		if (frontDob == null || ctx.MrzData.DateOfBirth == null)
		{
			return -1;
		}

		// With no settings, the threshold comes from a default FaceTecIdScanSettings instance.
		var settings = ctx.Settings ?? new FaceTecIdScanSettings();
		var matchingDigits = countMatchingDigits(ctx.MrzData.DateOfBirth.Value, frontDob.Value);
		if (matchingDigits < settings.MrzDateOfBirthMinMatchingDigits)
		{
			return 0;
		}

		return 1;
	}

	/// <summary>
	/// Both dates become eight yyyyMMdd digits and are zipped pairwise, so 19850312 against
	/// 19850321 agrees in six positions.
	/// </summary>
	private static int countMatchingDigits(DateTimeOffset a, DateTimeOffset b)
	{
		var aStr = a.ToString(@"yyyyMMdd", CultureInfo.InvariantCulture);
		var bStr = b.ToString(@"yyyyMMdd", CultureInfo.InvariantCulture);
		return aStr.Zip(bStr, (l, r) => l == r ? 1 : 0).Sum();
	}
}
