/*
 * Exposes the subject, public key, signature, algorithm, encoded form and signed data of the CSR
 * as properties, each produced by its own getter through a matching cached value holder instead of
 * being parsed up front.
 */
namespace Melsano.Pki {
	/// <summary>
	/// The fields of the CSR, each read on first use.
	/// </summary>
	public partial class Csr {

		public Name Subject => subjectValue.GetValue(getSubject, true);

		public PublicKey SubjectPublicKey => publicKeyValue.GetValue(getPublicKey, true);

		public byte[] SignatureValue => signatureValueValue.GetValue(getSignatureValue, true);

		public SignatureAlgorithm SignatureAlgorithm => signatureAlgorithmValue.GetValue(getSignatureAlgorithm, true);

		public byte[] EncodedValue => encodedValue.GetValue(getEncodedValue, true);

		internal byte[] DataSigned => dataSignedValue.GetValue(getDataSigned, true);

		internal Org.BouncyCastle.Asn1.X509.SubjectPublicKeyInfo SubjectPublicKeyInfo => subjectPublicKeyInfoValue.GetValue(getSubjectPublicKeyInfo, true);
	}
}
