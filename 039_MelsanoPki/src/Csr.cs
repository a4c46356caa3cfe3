using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// A Certificate Signing Request (CSR).
	/// </summary>
	public partial class Csr {
		LazyLoadedValue subjectValue;
		LazyLoadedValue publicKeyValue;
		LazyLoadedValue signatureValueValue;
		LazyLoadedValue signatureAlgorithmValue;
		LazyLoadedValue encodedValue;
		LazyLoadedValue dataSignedValue;
		LazyLoadedValue subjectPublicKeyInfoValue;
		BC.Pkcs.Pkcs10CertificationRequest request;
		
		private Csr(
				byte[] content
			) {
			try {
				// Both PEM text and raw BER/DER bytes go through the same reader, so the PEM
				// overload only has to turn its string into UTF-8 bytes.
				BC.Asn1.Asn1Object asn1Object = InternalUtil.ReadPemOrBer(content, PemObjects.Csr);
				request = new BC.Pkcs.Pkcs10CertificationRequest((BC.Asn1.Asn1Sequence)asn1Object);
			} catch (Exception e) {
				// Any failure, including a root that is not a sequence, surfaces as
				// InvalidCsrException so callers catch a single type.
				throw new InvalidCsrException("Unable to decode CSR", e);
			}
		}
		
		/// <summary>
		/// PEM label written by GetPemEncoded, giving "-----BEGIN CERTIFICATE REQUEST-----".
		/// </summary>
		private static string pemObjectType = "CERTIFICATE REQUEST";
		/// <summary>
		/// Decodes a PEM-encoded CSR.
		/// </summary>
		/// <param name="content">The CSR content</param>
		/// <returns>The decoded CSR</returns>
		public static Csr Decode(string content) {
			if (content == null) {
				throw new ArgumentNullException("The CSR to be decoded cannot be null");
			}
			return new Csr(Encoding.UTF8.GetBytes(content));
		}
        
		/// <summary>
		/// Decodes a BER/DER-encoded CSR.
		/// </summary>
		/// <param name="content">The CSR content</param>
		/// <returns>The decoded CSR</returns>
		public static Csr Decode(byte[] content) {
			if (content == null) {
				throw new ArgumentNullException("The CSR to be decoded cannot be null");
			}
			return new Csr(content);
		}

		/// <summary>
		/// Verifies the digital signature of the CSR.
		/// </summary>
		/// <returns>true if and only if the digital signature is valid</returns>
		public bool Verify() {
			return Verify(SubjectPublicKey);
		}
        
		/// <summary>
		/// Verifies if this CSR is signed by the key of the provided certificate.
		/// </summary>
		/// <param name="certificate">The certificate</param>
		/// <returns>true if the CSR is signed by provided certificate, false otherwise</returns>
		public bool VerifyCertificate(PKCertificate certificate) {
			if (certificate == null) {
				throw new ArgumentNullException("certificate");
			}
			return Verify(certificate.SubjectPublicKey);
		}

		/// <summary>
		/// Checks the signature over DER of CertificationRequestInfo with the given key, using the
		/// algorithm named in the request itself.
		/// </summary>
		internal bool Verify(
				PublicKey publicKey
			) {
			return SignatureAlgorithm.GetCsp(publicKey).VerifyData(DataSigned, SignatureValue);
		}

		/// <summary>
		/// Gets the PEM string encoding of this CSR
		/// </summary>
		/// <returns>The PEM-encoded string</returns>
		public string GetPemEncoded() {
			BC.Utilities.IO.Pem.PemObject pemObject = new BC.Utilities.IO.Pem.PemObject(pemObjectType, request.GetDerEncoded());
			string pem;
			using (StringWriter writer = new StringWriter()) {
				BC.Utilities.IO.Pem.PemWriter pemWriter = new BC.Utilities.IO.Pem.PemWriter(writer);
				pemWriter.WriteObject(pemObject);
				pem = writer.ToString();
			}

			return pem;
		}
        
		private Name getSubject() {
			return Name.GetInstance(request.GetCertificationRequestInfo().Subject);
		}
        
		private PublicKey getPublicKey() {
			return PublicKey.GetInstance(
				request.GetCertificationRequestInfo().SubjectPublicKeyInfo
			);
		}
        
		private byte[] getSignatureValue() {
			return request.Signature.GetBytes();
		}
        
		private SignatureAlgorithm getSignatureAlgorithm() {
			return SignatureAlgorithm.GetInstance(
				request.SignatureAlgorithm
			);
		}
        
		private byte[] getEncodedValue() {
			return request.GetDerEncoded();
		}
        
		/// <summary>
		/// The bytes actually signed: the DER of CertificationRequestInfo only, without the
		/// algorithm identifier or signature.
		/// </summary>
		private byte[] getDataSigned() {
			return request.GetCertificationRequestInfo().GetDerEncoded();
		}
        
		private BC.Asn1.X509.SubjectPublicKeyInfo getSubjectPublicKeyInfo() {
			return request.GetCertificationRequestInfo().SubjectPublicKeyInfo;
		}
	}
}
