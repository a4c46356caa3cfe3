using System;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Issuer
{
	/// <summary>
	/// This class implements a generator for issuing digital certificates remotely.
	/// </summary>
	public class RemotePKCertificateGenerator : BasePKCertificateGenerator
	{
		/// <summary>
		/// The certificate that will be used to sign the new certificate.
		/// </summary>
		public PKCertificate Issuer
		{
			get { return IssuerCertificate; }
			set { IssuerCertificate = value; }
		}

		/// <summary>
		/// Generates the to-sign-data that will be signed remotely with the Issuer's private key.
		/// </summary>
		/// <returns>The to-sign-data.</returns>
		public byte[] GenerateToSignData()
		{
			// The caller must sign exactly these DER bytes and pass them back unchanged to
			// GenerateCertificate.
			GenerateTbsCertificate();

			return TbsCert.GetDerEncoded();
		}

		/// <summary>
		/// Builds the certificate given the signature of the to-sign-data.
		/// </summary>
		/// <param name="signatureAlgorithm">Signature algorithm that was used to remotely sign the to-sign-data.</param>
		/// <param name="toSignData">The to-sign-data.</param>
		/// <param name="signature">The signature obtained from the remote signing service.</param>
		/// <param name="issuer">(Optional) Certificate that was used to validate the produced signature. If specified, the method will throw an exception in case it is inconsistent. Pass null to not perform any validation.</param>
		/// <returns>The digital certificate.</returns>
		public static PKCertificate GenerateCertificate(SignatureAlgorithm signatureAlgorithm, byte[] toSignData, byte[] signature, PKCertificate issuer = null)
		{
			if (toSignData == null)
			{
				throw new ArgumentNullException("toSignData");
			}

			if (signature == null)
			{
				throw new ArgumentNullException("signature");
			}

			// Try to parse the to-sign-data bytes. If they are invalid, an exception will be thrown now.
			BC.Asn1.X509.TbsCertificateStructure tbsCertificate;
			try
			{
				// Parsing fails early with InvalidParameterException if the bytes are not a
				// TBSCertificate.
				tbsCertificate = BC.Asn1.X509.TbsCertificateStructure.GetInstance(toSignData);
			}
			catch (Exception ex)
			{
				throw new InvalidParameterException(PKLibrary.Localizer.GetString("Issuer_Errors_CannotDecodeTbsCertificateStructure"), ex);
			}

			var x509 = new BC.X509.X509Certificate(
				new BC.Asn1.X509.X509CertificateStructure(
					tbsCertificate,
					signatureAlgorithm.GetAsn1(),
					new BC.Asn1.DerBitString(signature)));

			// Decode the encoded bytes. This is done to make the returned PKCertificate equal
			// to a decoded PKCertificate, such as the ones used by App validation will see.
			var result = PKCertificate.Decode(x509.GetEncoded());

			// Without an issuer, no signature check is done and a certificate with an invalid
			// signature can be returned.
			if (issuer != null)
			{
				// Compare this.Issuer.Certificate.PublicKey with signature
				var signatureCsp = issuer.GetSignatureCsp(signatureAlgorithm.DigestAlgorithm);
				// Verification runs over the caller's original bytes, the same bytes that were
				// signed.
				bool isOk = signatureCsp.VerifyData(toSignData, signature);

				if (!isOk)
				{
					throw new InvalidIssuedCertificateException(PKLibrary.Localizer.GetString("Issuer_Errors_CertificateFaultyIssued"));
				}
			}

			return result;
		}
	}
}
