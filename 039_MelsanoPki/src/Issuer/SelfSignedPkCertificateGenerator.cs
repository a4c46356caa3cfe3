using System;
using System.Linq;
using BC = Org.BouncyCastle;

namespace Melsano.Pki.Issuer
{
	/// <summary>
	/// This class implements a generator for self-signed certificates.
	/// </summary>
	/// <remarks><para>Self-signed certificates are end-entity certificates whose issuer is the same as the
	/// subject: the private key that generates the signature is the same from which the public key was
	/// derived.</para>
	/// <para>This method will generate the certificate and the associated Certification Signing Request
	/// (CSR) associated with it.</para></remarks>
	public class SelfSignedPKCertificateGenerator : BasePKCertificateGenerator
	{
		private PrivateKey privateKey;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <remarks>If no extensions are specified, the generator will create a self-signed certificate with
		/// the fields CertificateChainLevel set to EndEntity and IsSelfSigned set to TRUE.</remarks>
		public SelfSignedPKCertificateGenerator()
		{
			// These defaults satisfy checkParameters; changing IsSelfSigned to false is allowed
			// only with CertificateLevel RootCA.
			IsSelfSigned = true;
			CertificateLevel = CertificateChainLevels.EndEntity;
		}

		/// <summary>
		/// Private key that will be used to sign and also to get the public key that will be in the certificate
		/// </summary>
		public PrivateKey PrivateKey
		{
			get { return privateKey; }
			set { privateKey = value; }
		}

		/// <summary>
		/// Generates the certificate.
		/// </summary>
		/// <returns>The output structure.</returns>
		public PKCertificate GenerateCertificate()
		{
			// Checks run first, so a missing key or algorithm throws before any signing.
			checkParameters();
			var csrGenerator = new CsrGenerator()
			{
				PublicKey = PublicKey.GetInstance(this.PrivateKey.UnderlyingPrivateKey)
			};

			var csrSignBytes = csrGenerator.GetToSignBytes();
			var signatureCsp = PrivateKey.GetSignatureCsp(this.SignatureAlgorithm.DigestAlgorithm);
			var csrSignature = signatureCsp.SignData(csrSignBytes);
			// The CSR is signed with the same key and digest as the certificate, then stored in
			// Csr.
			csrGenerator.SetPrecomputedSignature(this.SignatureAlgorithm, csrSignature, csrSignBytes);
			this.Csr = csrGenerator.Generate(verifySignature: true);

			// TbsCert is built only after Csr is set.
			GenerateTbsCertificate();

			// The same signature object signs both the CSR and the certificate.
			var signature = signatureCsp.SignData(TbsCert.GetDerEncoded());

			var x509 = new BC.X509.X509Certificate(
				new BC.Asn1.X509.X509CertificateStructure(
					TbsCert,
					SignatureAlgorithm.GetAsn1(),
					new BC.Asn1.DerBitString(signature)));

			// Decode the encoded bytes. This is done to make the returned PKCertificate equal
			// to a decoded PKCertificate, such as the ones used by App validation will see.
			return PKCertificate.Decode(x509.GetEncoded());
		}

		/// <summary>
		/// Verifies whether all the mandatory parameters are correctly filled
		/// </summary>
		private void checkParameters()
		{
			if (this.PrivateKey == null)
			{
				// Reported under the parameter name "privateKey".
				throw new ArgumentNullException("privateKey");
			}

			if ((!this.IsSelfSigned) && (this.CertificateLevel != CertificateChainLevels.RootCA))
			{
				throw new InvalidParameterException(
					string.Format(
						PKLibrary.Localizer.GetString("Issuer_Errors_SelfSignedOrCaMandatory"),
						"IsSelfSigned",
						"CertificateLevel",
						CertificateChainLevels.RootCA));
			}

			if (this.SignatureAlgorithm == null)
			{
				throw new ArgumentNullException(PKLibrary.Localizer.GetString("Issuer_Errors_SelfSignedSignatureMandatory"));
			}
		}
	}
}
