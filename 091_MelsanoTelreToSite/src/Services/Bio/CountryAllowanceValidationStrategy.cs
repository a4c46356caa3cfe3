/*
 * Scores a front-side scan by its document country against Settings.AllowedCountries. It returns
 * -1 when no allow list is set, and 0 when nothing matches. It returns 1 when the trimmed country
 * matches an entry case-insensitively, or when AllowAnyCountryPassport is set and the document
 * type is "passport".
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.TelreTo.Site.Services.Bio;

public class CountryAllowanceValidationStrategy : FaceTecIdScanValidationStrategy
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
		var settings = ctx.Settings;
		if (settings.AllowedCountries == null || settings.AllowedCountries.Count == 0)
		{
			return -1;
		}

		// A missing country stays null here and so never equals an entry, which leaves only the
		// passport rule able to score 1.
		var country = ctx.CurrentFields?.DocumentCountry?.Trim().ToLower();
		if (settings.AllowedCountries.Any(allowed => allowed.ToLower().Trim() == country))
		{
			return 1;
		}

		if (settings.AllowAnyCountryPassport)
		{
			if (ctx.CurrentFields?.DocumentType?.ToLower() == "passport")
			{
				return 1;
			}
		}

		return 0;
	}
}
