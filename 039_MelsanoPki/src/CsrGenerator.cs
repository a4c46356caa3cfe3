using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Melsano.Pki.Util.Licensing;

using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Used to generate Certificate Signing Requests (CSRs).
	/// </summary>
	public class CsrGenerator {
		SignatureAlgorithm signatureAlgorithm;
		byte[] signature;
		byte[] toSignBytes;
		BC.Asn1.Pkcs.CertificationRequestInfo csrInfo;
		List<BC.Asn1.X509.AttributeX509> attributes;
		Name subject;
		PublicKey publicKey;
		
		/// <summary>
		/// Initializes a new CSR generator object.
		/// </summary>
		public CsrGenerator() {
			// The license is checked here and again before every generation step, in
			// verifyParameters.
			LicenseManager.Check(Features.CA);
			attributes = new List<BC.Asn1.X509.AttributeX509>();
		}
		
		/// <summary>
		/// Used when Subject is null; being static, a change through DefaultSubject affects every
		/// generator in the process.
		/// </summary>
		private static Name defaultSubject = NameGenerator.GenerateWithCommonNameOnly("CSR Digitally signed request for a certificate, using Melsano PKI", NameGeneratorTypePolicies.PrintableStringsOnly);
		/// <summary>
		/// The default CSR subject to be used for a CSR that has no Subject defined.
		/// </summary>
		public static Name DefaultSubject {
			get { return defaultSubject; }
			set { defaultSubject = value; }
		}

		/// <summary>
		/// Gets or sets the subject to be comprised by this CSR.
		/// </summary>
		public Name Subject {
			get {
				return subject;
			}
			set {
				subject = value;
			}
		}

		/// <summary>
		/// Gets or sets the public key to be comprised and signed by this CSR.
		/// </summary>
		public PublicKey PublicKey {
			get {
				return publicKey;
			}
			set {
				publicKey = value;
			}
		}

		/// <summary>
		/// Sets the parameters of the public key to be comprised and signed by this CSR.
		/// </summary>
		/// <param name="publicKeyParameters">the parameters of the public key to be comprised and signed by this CSR</param>
		/// <remarks>For RSA algorithms, only public keys up to 16384 bits in size are supported.</remarks>
		public void SetPublicKeyParameters(RSAParameters publicKeyParameters) {
			PublicKey = new RSAPublicKey(publicKeyParameters);
		}
		
		/// <summary>
		/// Gets the bytes to be signed by some external signature component.
		/// The signature may then by added to this CSR by calling the method
		/// SetPrecomputedSignature().
		/// </summary>
		/// <remarks><p>The call to this method must be followed by the creation
		/// of an external signature using the output of this method (referenced
		/// as 'bytes to be signed'). The omission of such call may result in an
		/// InvalidOperationException.</p></remarks>
		/// <returns>The byte array to be signed</returns>
		public byte[] GetToSignBytes() {
			// The signature is not required yet, only a public key, because it is produced from
			// these bytes.
			verifyParameters(false);
			// generateCsrInfo caches its result, so the key, subject and extensions must be set
			// before this call; later changes are not reflected in the signed bytes.
			return generateCsrInfo().GetDerEncoded();
		}

		/// <summary>
		/// Sets the CSR signature manually.
		/// </summary>
		/// <param name="signatureAlgorithm">The signature algorithm used to sign the data</param>
		/// <param name="signature">The precomputed signature</param>
		/// <param name="toSignBytes">The bytes to be signed</param>
		/// <remarks>This is meant to be used in cases in tha CSR is signed by some security device,
		/// such as an HSM or a smart card.</remarks>
		public void SetPrecomputedSignature(SignatureAlgorithm signatureAlgorithm, byte[] signature, byte[] toSignBytes = null) {
			this.signatureAlgorithm = signatureAlgorithm;
			this.signature = signature;
			this.toSignBytes = toSignBytes;
			// Given the signed bytes, the request info is rebuilt from them and the public key is
			// taken from it, so a generator that was not used to obtain the bytes can still
			// assemble the CSR.
			if (toSignBytes != null) {
				csrInfo = BC.Asn1.Pkcs.CertificationRequestInfo.GetInstance(InternalUtil.ToAsn1Object(toSignBytes));
				PublicKey = Melsano.Pki.PublicKey.GetInstance(csrInfo.SubjectPublicKeyInfo);
			}
		}

		/// <summary>
		/// Generates and returns this CSR.
		/// </summary>
		/// <remarks>The call to this method must be performed after SetPrecomputedSignature().
		/// The omission of such call may result in an InvalidOperationException.</remarks>
		/// <param name="verifySignature">whether to verify the CSR signature</param>
		/// <param name="includeHeaders">no effect here (a CSR object's GetPemEncoded always writes the PEM header lines); taken as other versions take it</param>
		/// <returns>A CSR object</returns>
		public Csr GenerateCsr(bool verifySignature = true, bool includeHeaders = true) {
			verifyParameters(true);
			
			BC.Asn1.Pkcs.CertificationRequestInfo info = generateCsrInfo();
			
			if (verifySignature) {
				// Prefers the exact bytes the caller signed over a re-encoding, so the check
				// matches what the external device signed.
				byte[] signedBytes = toSignBytes ?? info.GetDerEncoded();
				if (!signatureAlgorithm.VerifyData(PublicKey, signedBytes, signature)) {
					// Stops a request with a signature that does not match from being emitted.
					throw new Exception("Validation of precomputed signature failed");
				}
			}

			BC.Asn1.Pkcs.CertificationRequest request = new BC.Asn1.Pkcs.CertificationRequest(info, signatureAlgorithm.GetAsn1(), new BC.Asn1.DerBitString(signature));
			// Re-decoding the fresh DER makes the returned Csr identical to one parsed from
			// outside.
			return Csr.Decode(request.GetDerEncoded());
		}
		
		/// <summary>
		/// Generates and returns this CSR.
		/// </summary>
		/// <remarks>The call to this method must be performed after SetPrecomputedSignature().
		/// The omission of such call may result in an InvalidOperationException.</remarks>
		/// <param name="verifySignature">whether to verify the CSR signature</param>
		/// <param name="includeHeaders">whether the PEM header and footer lines are written, or only the Base64 body</param>
		/// <returns>A CSR object</returns>
		public string Generate(bool verifySignature = true, bool includeHeaders = true) {
			var pem = GenerateCsr(verifySignature).GetPemEncoded();
			return includeHeaders ? pem : string.Concat(pem.Split('\n').Where(l => !l.StartsWith("-----")).Select(l => l.Trim()));
		}
		
		private void verifyParameters(
				bool requireSignature
			) {
			LicenseManager.Check(Features.CA);
			if (PublicKey == null) {
				// A null key with a signature already set means SetPrecomputedSignature was called
				// without toSignBytes, so the message asks for those bytes.
				throw new InvalidOperationException((
					signature == null ?
					"You must inform the public key that will be signed on this CSR prior to generating it." :
					"You must inform the output of GetToSignBytes() on generate the same CSR"
				));
			}
			if (requireSignature && signature == null) {
				throw new InvalidOperationException("You must provide the signature of the output of GetToSignBytes() prior to validating or generating the CSR");
			}
		}
		
		/// <summary>
		/// Adds the provided extensions to the CSR.
		/// </summary>
		/// <param name="extensions">The extensions to be added</param>
		public void AddExtensions(X509Extensions extensions) {
			// Every call adds a separate extensionRequest attribute; calling it twice yields two
			// such attributes.
			attributes.Add(new BC.Asn1.X509.AttributeX509(
				new BC.Asn1.DerObjectIdentifier(Oids.Pkcs9ExtensionRequest),
				new BC.Asn1.DerSet(extensions.BCExtensions)
			));
		}
		
		private BC.Asn1.Pkcs.CertificationRequestInfo generateCsrInfo() {
			// Built once and reused, so GetToSignBytes and GenerateCsr encode the same info, which
			// the signature depends on.
			return (csrInfo ?? (csrInfo = new BC.Asn1.Pkcs.CertificationRequestInfo(
					(Subject ?? DefaultSubject).Asn1Object,
					PublicKey.GetAsn1(),
					new BC.Asn1.DerSet(attributes.ToArray())
				)));
		}
	}
}
