/*
 * Carries the data for a report on one biometric authentication session; only the session is
 * non-nullable, and the liveness status, result data and verification identifier may each be null.
 */
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class AuthenticationResultReportData {
	public BioAuthenticationSession Session { get; set; } = null!;
	public FaceLivenessSessionStatusInfo? LivenessStatus { get; set; }
	public BioSessionResultStorageData? ResultData { get; set; }
	public FaceIdentityVerificationIdentifier? FaceIdentityVerificationIdentifier { get; set; }
}
