/*
 * Checks the front-side document type against ExpectedIdCaptureParams.DocumentType: -1 when no
 * type is expected, 1 on a case-insensitive match under the current culture, 0 otherwise.
 */
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class ExpectedDocumentTypeValidationStrategy : FaceTecIdScanValidationStrategy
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
		var expectedDocType = ctx.ExpectedIdCaptureParams?.DocumentType;
		if (string.IsNullOrEmpty(expectedDocType))
		{
			return -1;
		}

		// A null scanned type becomes an empty string, which cannot equal the non-empty expected
		// type, so it scores 0.
		if (expectedDocType.Equals(ctx.CurrentFields?.DocumentType ?? "", StringComparison.CurrentCultureIgnoreCase) == false)
		{
			return 0;
		}

		return 1;
	}
}
