using BC = Org.BouncyCastle;
namespace Melsano.Pki.Issuer
{
	/// <summary>
	/// This class implements a generator for issuing digital certificates by signing
	/// them locally with a digital certificate.
	/// </summary>
	public class PKCertificateGenerator : BasePKCertificateGenerator
	{
		private PKCertificateWithKey issuer;

		/// <summary>
		/// The certificate and private key that will be used to sign the new certificate, which
		/// will be the certificate's issuer.
		/// </summary>
		public PKCertificateWithKey Issuer
		{
			get { return issuer; }
			// Setting Issuer also sets IssuerCertificate, so a null value throws here on
			// value.Certificate.
			set
			{
				issuer = value;
				IssuerCertificate = value.Certificate;
			}
		}

		/// <summary>
		/// Generates the certificate.
		/// </summary>
		/// <returns>The digital certificate.</returns>
		public PKCertificate GenerateCertificate()
		{
			// Builds TbsCert, which must exist before its DER bytes are signed.
			GenerateTbsCertificate();

			var signature = Issuer.SignData(SignatureAlgorithm, TbsCert.GetDerEncoded());

			var x509 = new BC.X509.X509Certificate(
				new BC.Asn1.X509.X509CertificateStructure(
					TbsCert,
					SignatureAlgorithm.GetAsn1(),
					new BC.Asn1.DerBitString(signature)));

			// Decode the encoded bytes. This is done to make the returned PKCertificate equal
			// to a decoded PKCertificate, such as the ones used by App validation will see.
			var result = PKCertificate.Decode(x509.GetEncoded());

			// Compare this.Issuer.Certificate.PublicKey with signature
			var signatureCsp = this.Issuer.Certificate.GetSignatureCsp(SignatureAlgorithm);
			// The signature is verified with the issuer certificate's key over the re-encoded TBS;
			// a mismatch throws instead of returning a bad certificate.
			bool isOk = signatureCsp.VerifyData(result.TbsCertificateEncoded, signature);

			if (!isOk)
			{
				throw new InvalidIssuedCertificateException(PKLibrary.Localizer.GetString("Issuer_Errors_CertificateFaultyIssued"));
			}

			return result;
		}
	}
}
