/*
 * Carries the data for a report on one biometric enrollment session; the liveness status, result
 * data, face self-match level and verification identifier may each be null.
 */
using Melsano.TelreTo.Api.Bio.Sessions;
using Melsano.TelreTo.Site.Classes.Bio.Storage;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Classes.Bio;

public class EnrollmentResultReportData {
	public BioEnrollmentSession Session { get; set; } = null!;
	public FaceLivenessSessionStatusInfo? LivenessStatus { get; set; }
	public BioSessionResultStorageData? ResultData { get; set; }
	public int? FaceSelfMatchLevel { get; set; }
	public FaceIdentityVerificationIdentifier? FaceIdentityVerificationIdentifier { get; set; }
}
