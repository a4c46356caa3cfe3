/*
 * Compares the front-side ID number with the expected one after both go through NormalizeIdNumber,
 * returning -1 when nothing is expected, 1 on a match and 0 otherwise; the MRZ ID strategy reuses
 * the same normalization.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class ExpectedIdNumberValidationStrategy : FaceTecIdScanValidationStrategy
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
		var expected = ctx.ExpectedIdCaptureParams?.IdNumber;
		if (string.IsNullOrEmpty(expected))
		{
			return -1;
		}

		var expectedIdNumber = NormalizeIdNumber(ctx.ExpectedIdCaptureParams.IdNumber);
		var actualIdNumber = NormalizeIdNumber(ctx.CurrentFields?.IdNumber ?? "");
		if (expectedIdNumber.Equals(actualIdNumber, StringComparison.CurrentCultureIgnoreCase) == false)
		{
			return 0;
		}

		return 1;
	}

	/// <summary>
	/// After the three removal helpers, leading zeros are dropped and the result is upper-cased, so
	/// "00123ab" becomes "123AB"; an ID made only of zeros normalizes to an empty string.
	/// </summary>
	public static string NormalizeIdNumber(string idNumber)
	{
		return idNumber
			.RemoveNonAlphanumerics()
			.RemovePunctuation()
			.RemoveAllWhiteSpaces()
			.TrimStart('0')
			.ToUpperInvariant();
	}
}
