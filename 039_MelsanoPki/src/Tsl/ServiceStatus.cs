/*
 * Internal trust-service statuses with Unknown as 0, covering accordance, supervision,
 * accreditation, national-level recognition or deprecation, and granted or withdrawn.
 */
namespace Melsano.Pki.Tsl
{
	internal enum ServiceStatus
	{
		Unknown,
		InAccordance,
		Expired,
		Suspended,
		Revoked,
		NotInAccordance,
		UnderSupervision,
		SupervisionInCessation,
		SupervisionCeased,
		SupervisionRevoked,
		Accredited,
		AccreditationCeased,
		AccreditationRevoked,
		SetByNationalLaw,
		RecognisedAtNationalLevel,
		DeprecatedByNationalLaw,
		DeprecatedAtNationalLevel,
		Granted,
		Withdrawn,
	}
}
