/*
 * Corroborates the front ID number with the MRZ after normalizing both with
 * ExpectedIdNumberValidationStrategy.NormalizeIdNumber. It scores 1 when the MRZ document number
 * matches, or failing that when any space-separated token of OptionalData1 does, and 0 otherwise.
 * It returns -1 when MRZ checking is off and 0 when no MRZ was read.
 */
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.TelreTo.Site.Services.Bio;

public class ExpectedMrzIdNumberValidationStrategy : FaceTecIdScanValidationStrategy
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

		// Assumes FrontChosenFields is not null here. A null IdNumber in it is treated as empty
		// before NormalizeIdNumber.
		var frontIdNumber = ExpectedIdNumberValidationStrategy.NormalizeIdNumber(ctx.FrontChosenFields.IdNumber ?? string.Empty);
		var mrzIdNumber = ExpectedIdNumberValidationStrategy.NormalizeIdNumber(ctx.MrzData.DocumentNumber);
		// The length check stops an empty MRZ number, such as one made only of zeros, from
		// matching an empty front number.
		if ((mrzIdNumber.Length > 0) &&
			mrzIdNumber.Equals(frontIdNumber, StringComparison.OrdinalIgnoreCase))
		{
			return 1;
		}

		if (matchesOptionalData(frontIdNumber, optionalData1: ctx.MrzData.OptionalData1))
		{
			return 1;
		}

		return 0;
	}

	/// <summary>
	/// Each token is normalized on its own and must be non-empty, so OptionalData1 "X 0012345"
	/// yields "X" and "12345" and matches a front number of "12345".
	/// </summary>
	private static bool matchesOptionalData(string frontIdNumber, string optionalData1)
	{
		if (!string.IsNullOrEmpty(optionalData1))
		{
			// Optional MRZ data often contains junk but sometimes does contain a correct IDNumber.
			var optionalTokens = optionalData1.Split(' ', StringSplitOptions.RemoveEmptyEntries)
				.Select(ExpectedIdNumberValidationStrategy.NormalizeIdNumber);
			if (optionalTokens.Any(c => c.Length > 0 && c.Equals(frontIdNumber, StringComparison.OrdinalIgnoreCase)))
			{
				return true;
			}
		}

		return false;
	}
}
