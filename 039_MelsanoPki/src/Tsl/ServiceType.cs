/*
 * Internal trust-service types with EUGeneric as 0 and the default, covering CA, time-stamping,
 * OCSP and CRL services, registration, delivery, preservation, escrow and policy authorities;
 * Unspecified is last.
 */
namespace Melsano.Pki.Tsl
{
	internal enum ServiceType
	{
		EUGeneric,
		CAPKCertificates,
		CAQualifiedCertificates,
		Tsa,
		QualifiedTsts,
		TssQualifiedCertificates,
		TssAdEsqCandQes,
		Ocsp,
		OcspQc,
		Crl,
		CrlQc,
		Ra,
		RaNotHavingPkiId,
		AttributeCertGen,
		NationalRootCaQc,
		IdVerificateion,
		CertificateGeneration,
		Archive,
		RegisteredEMail,
		EletronicDeliveryService,
		EletronicDeliveryServiceQ,
		PreservationService,
		PreservationServiceQ,
		KeyEscrow,
		PinPassword,
		SignaturePolicyAuthority,
		SupervisorySystem,
		Voluntary,
		TslIssuer,
		Unspecified
	}
}
