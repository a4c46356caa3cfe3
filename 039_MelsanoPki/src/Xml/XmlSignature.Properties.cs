/*
 * Exposes the signature's XAdES signed and unsigned properties as read-only members. Each member
 * passes its own private getter method to the GetValue of a matching field. That field's GetValue
 * decides whether the getter runs on a given access. Nothing here sets or changes a value.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Pki.Xml {
	/// <summary>
	/// The signed and unsigned properties of the signature, each read on first use.
	/// </summary>
	public partial class XmlSignature {

		/// <summary>
		/// Nullable, so the property can give null instead of a date when the getter finds no
		/// signing time.
		/// </summary>
		public DateTimeOffset? SigningTime => _signingTime.GetValue(getSigningTime);

		public List<CertificateReference> SigningCertificateReferences => _signingCertificateRefs.GetValue(getSigningCertificateReferences);

		public XmlPolicyIdentifier PolicyIdentifier => _policyIdentifier.GetValue(getPolicyIdentifier);

		public List<PKCertificate> CertificateValues => _certificateValues.GetValue(getCertificatesValues);

		public RevocationValues RevocationValues => _revocationValues.GetValue(getRevocationValues);

		public List<CertificateReference> CompleteCertificateRefs => _completeCertificateRefs.GetValue(getCompleteCertificateRefs);

		public CompleteRevocationReferences CompleteRevocationRefs => _completeRevocationRefs.GetValue(getCompleteRevocationRefs);

		/// <summary>
		/// The timestamp properties return lists, so a signature may carry several timestamps of
		/// one kind.
		/// </summary>
		public List<XadesTimestamp> SignatureTimestamps => _signatureTimestamps.GetValue(getSignatureTimestamps);

		public List<XadesTimestamp> SigAndRefsTimestamps => _sigAndRefsTimestamps.GetValue(getSigAndRefsTimestamps);

		public List<XadesTimestamp> ArchiveTimestamps => _archiveTimestamps.GetValue(getArchiveTimestamps);

		public CommitmentType CommitmentType => _commitmentType.GetValue(getCommitmentType);

		public DataObjectFormat DataObjectFormat => _dataObjectFormat.GetValue(getDataObjectFormat);
	}
}
