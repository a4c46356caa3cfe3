using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

/// <summary>
/// Resolution of the NoMatch identification strategy. External face identity verification takes
/// precedence over manual validation; without either, the authentication fails on NoMatch.
/// Enabling both at the same time is refused (see <see cref="EnsureNotAmbiguous"/>).
/// </summary>
public static class BioNoMatchStrategyResolver {
	/// <summary>
	/// External verification is checked first, so it wins even if both flags are set; callers rely
	/// on EnsureNotAmbiguous to reject that case.
	/// </summary>
	public static BioNoMatchStrategies Resolve(bool externalVerificationEffective, bool manualValidationEffective) {
		if (externalVerificationEffective) return BioNoMatchStrategies.ExternalVerification;
		if (manualValidationEffective) return BioNoMatchStrategies.ManualValidation;
		return BioNoMatchStrategies.FailAuthentication;
	}

	/// <summary>
	/// Throws when external verification and manual validation are both in effect.
	/// </summary>
	public static void EnsureNotAmbiguous(bool externalVerificationEffective, bool manualValidationEffective) {
		// Used where the settings are saved, so an ambiguous configuration is refused outright
		// instead of being resolved by precedence.
		if (externalVerificationEffective && manualValidationEffective) {
			throw new ApiException(Api.ErrorCodesV2.FaceIdentityVerificationNoMatchStrategyAmbiguous,
				"Manual biometric validation and external face identity verification on NoMatch cannot both be enabled for the same subscription. Disable one of them first.");
		}
	}
}
