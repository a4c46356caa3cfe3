using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1.Ess;

namespace Melsano.Pki {
	/// <summary>
	/// The signing-certificate (v1) or signing-certificate-v2 signed attribute of a CMS signature.
	/// </summary>
	public class SigningCertificateAttribute {

		/// <summary>
		/// The references of the attribute; the first one is the signing certificate.
		/// </summary>
		public List<CertificateReference> CertificateReferences { get; private set; }

		/// <summary>
		/// The digest of the signing certificate (first reference).
		/// </summary>
		public DigestAlgorithmAndValue Digest {
			get {
				var first = CertificateReferences.FirstOrDefault();
				return first == null ? null : new DigestAlgorithmAndValue(first.HashAlgorithm, first.HashValue);
			}
		}

		/// <summary>
		/// The issuer named in the first reference, or null when it names none.
		/// </summary>
		public Name IssuerName {
			get {
				Name name = null;
				var issuer = CertificateReferences.FirstOrDefault()?.Issuer;
				return issuer != null && issuer.TryGetName(out name) ? name : null;
			}
		}

		public System.Numerics.BigInteger? SerialNumber => CertificateReferences.FirstOrDefault()?.SerialNumber;

		internal static SigningCertificateAttribute GetInstance(SigningCertificate attribute) {
			// ESSCertID always hashes with SHA-1.
			return new SigningCertificateAttribute() {
				CertificateReferences = attribute.GetCerts().Select(id => new CertificateReference() {
					HashAlgorithm = DigestAlgorithm.SHA1,
					HashValue = id.GetCertHash(),
					Issuer = id.IssuerSerial == null ? null : GeneralNames.GetInstance(id.IssuerSerial.Issuer),
					SerialNumber = id.IssuerSerial == null ? null : id.IssuerSerial.Serial.ToNetBigInteger()
				}).ToList()
			};
		}

		internal static SigningCertificateAttribute GetInstance(SigningCertificateV2 attribute) {
			// ESSCertIDv2 defaults to SHA-256 when no algorithm is written.
			return new SigningCertificateAttribute() {
				CertificateReferences = attribute.GetCerts().Select(id => new CertificateReference() {
					HashAlgorithm = DigestAlgorithm.GetInstanceByOid(id.HashAlgorithm.Algorithm.Id),
					HashValue = id.GetCertHash(),
					Issuer = id.IssuerSerial == null ? null : GeneralNames.GetInstance(id.IssuerSerial.Issuer),
					SerialNumber = id.IssuerSerial == null ? null : id.IssuerSerial.Serial.ToNetBigInteger()
				}).ToList()
			};
		}
	}
}
