using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio.Settings;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Services.Bio;

public class DateOfExpirationValidationStrategy : FaceTecIdScanValidationStrategy
{
	private ITimeProvider _timeProvider;

	public DateOfExpirationValidationStrategy(ITimeProvider timeProvider)
	{
		_timeProvider = timeProvider;
	}

	public override IReadOnlyList<FaceTecIdScanValidationSteps> ApplicableSteps
	{
		get
		{
			return new[]
			{
				FaceTecIdScanValidationSteps.FrontCorroboration,
				FaceTecIdScanValidationSteps.BackCorroboration,
			}.AsReadOnly();
		}
	}

	/// <summary>
	/// Returns -1 when expiry is not required, and also when a two-sided document's front has no
	/// expiry date, so the back can still supply it.
	/// </summary>
	public override double ComputeContribution(FaceTecIdScanValidationContext ctx)
	{
		if (!ctx.Settings.RequireNonExpiredDocument)
		{
			return -1;
		}

		if (ctx.CurrentDocumentSide == FaceTecIdScanDocumentSides.Front &&
			ctx.CurrentFields?.DateOfExpiration == null)
		{
			// A one-sided document has no back to carry the date, so a missing expiry on its front
			// fails.
			if (ctx.IsOneSidedDocument)
			{
				return 0;
			}

			return -1;
		}

		// The front deferred to the back, so a document with no expiry date on either side fails.
		if (ctx.CurrentDocumentSide == FaceTecIdScanDocumentSides.Back &&
			ctx.CurrentFields?.DateOfExpiration == null && ctx.FrontChosenFields?.DateOfExpiration == null)
		{
			return 0;
		}

		// A back with no expiry field whose front carried the date scores 1.
		if (ctx.CurrentFields?.DateOfExpiration != null &&
			ctx.CurrentFields.DateOfExpiration < _timeProvider.Now)
		{
			return 0;
		}

		return 1;
	}
}
