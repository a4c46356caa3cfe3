/*
 * Tunable rules for FaceTec ID scans: attempt caps per side, expiry, MRZ name and birth-date
 * matching tolerances, allowed countries, and whether checks may be waived or skipped.
 */
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;

namespace Melsano.TelreTo.Site.Classes.Bio.Settings;

public class FaceTecIdScanSettings
{
	public int MaxFrontAttempts { get; set; } = 2;

	public int MaxBackAttempts { get; set; } = 3;

	public bool RequireNonExpiredDocument { get; set; } = true;
	public int MrzGivenNameMinPrefixLength { get; set; } = 3;
	public int MrzDateOfBirthMinMatchingDigits { get; set; } = 6;
	public bool AllowAnyCountryPassport { get; set; } = true;

	/// <summary>
	/// This has no default, so it is null unless configured.
	/// </summary>
	public List<string> AllowedCountries { get; set; }

	public bool WaiveAllBackChecksOnAttemptExhaustion { get; set; } = true;
	public bool AllowIdCaptureValidationSkips { get; set; }
	public bool FillDecisionMetadataDebugInfo { get; set; }
}
