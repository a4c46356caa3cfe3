using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Melsano.Pki.Util.Licensing;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Generates CRLs signed by the issuer.
	/// </summary>
	public class CrlGenerator {

		/// <summary>
		/// The warnings generated while generating the CRL.
		/// </summary>
		public List<String> Warnings { get; private set; }

		private PKCertificateWithKey _issuerWithKey;
		private PKCertificate _issuer;
		private DateTimeOffset? _thisUpdate;
		private DateTimeOffset? _nextUpdate;
		private BigInteger? _serialNumber;
		private SignatureAlgorithm _signatureAlg;
		private BC.Asn1.X509.TbsCertificateList _tbsCertList;
		private byte[] _preComputedSignature;

		private List<CrlEntry> _entries;

		/// <summary>
		/// Constructs a new CrlGenerator
		/// </summary>
		public CrlGenerator() {
			// Checked here and again before each generation, so a license change after
			// construction is still caught.
			LicenseManager.Check(Features.CA);
			this.Warnings = new List<string>();
			_entries = new List<CrlEntry>();
		}

		/// <summary>
		/// Sets the date of creation of this CRL.
		/// Defaults to 'now'.
		/// </summary>
		/// <param name="thisUpdate">Date of this CRL</param>
		public void SetThisUpdate(DateTimeOffset thisUpdate) {
			_thisUpdate = thisUpdate;
		}
		/// <summary>
		/// Sets the date of when the issuer commits to publishing a new CRL.
		/// </summary>
		/// <param name="nextUpdate">Date of the next CRL</param>
		public void SetNextUpdate(DateTimeOffset nextUpdate) {
			_nextUpdate = nextUpdate;
		}
		/// <summary>
		/// Sets the date of this CRL and the next date for which the
		/// issuer commits to publishing a new CRL.
		/// </summary>
		/// <param name="timeToNextUpdate">The time interval between the next CRL and now.</param>
		public void SetThisAndNextUpdateFromNow(TimeSpan timeToNextUpdate) {
			_thisUpdate = PkiTimeProvider.Now;
			// thisUpdate and nextUpdate come from one clock read; with a 7 day span, a now of noon
			// gives nextUpdate at noon seven days later.
			_nextUpdate = _thisUpdate + timeToNextUpdate;
		}
		/// <summary>
		/// Sets the signature algorithm iused to sign the CRL.
		/// </summary>
		/// <param name="signatureAlg">Signature algorithm</param>
		public void SetSignatureAlgorithm(SignatureAlgorithm signatureAlg) {
			_signatureAlg = signatureAlg;
		}
		/// <summary>
		/// Sets the serial number to be used in CRL.
		/// </summary>
		/// <param name="serialNumber">Serial number of this CRL</param>
		public void SetSerialNumber(BigInteger serialNumber) {
			_serialNumber = serialNumber;
		}
		/// <summary>
		/// Sets the issuer certificate, required to generate CRL and informs the
		/// issuer's private key, which can produce the signature.
		/// </summary>
		/// <param name="issuerWithKey">Issuer certificate, containing the private key</param>
		public void SetIssuer(PKCertificateWithKey issuerWithKey) {
			// Keeps the certificate as issuer too, so the issuer name and key identifier come from
			// the signing certificate.
			_issuerWithKey = issuerWithKey;
			_issuer = _issuerWithKey.Certificate;
		}
		/// <summary>
		/// Sets the issuer's certificate, required to determine the issuer's info to be used
		/// in the CRL.
		/// </summary>
		/// <param name="issuer">Issuer certificate. It may be a certificate without key.</param>
		public void SetIssuer(PKCertificate issuer) {
			_issuer = issuer;
		}

		/// <summary>
		/// Sets a pre-computed signature to be used in the CRL, producing a
		/// result identical to usual generation.
		/// </summary>
		/// <param name="signature">Singature ot be used</param>
		/// <param name="toSignBytes">Contents which where signed to produce the above signature</param>
		/// <remarks>The parameters (issuer, sig algorithm etc.) must be identical to
		/// the CRL used to generate the pre-computed signature.</remarks>
		public void SetPrecomputedSignature(byte[] signature, byte[] toSignBytes) {
			if(signature == null) throw new ArgumentNullException(Resources.ErrorSignatureNull);
			if(toSignBytes == null) throw new ArgumentNullException(Resources.ErrorToSignBytesNull);
			// The given bytes replace the generated body, so issuer, dates, entries and algorithm
			// all come from them; later setter calls no longer affect the output.
			_tbsCertList = BC.Asn1.X509.TbsCertificateList.GetInstance(
				InternalUtil.ToAsn1Object(
					toSignBytes
				)
			);
			// The algorithm is taken from the signed body so the outer algorithm matches what was
			// signed.
			_signatureAlg = SignatureAlgorithm.GetInstance(_tbsCertList.Signature);
			_preComputedSignature = signature;
		}

		/// <summary>
		/// Adds a revocation entry to the CRL.
		/// </summary>
		/// <param name="certificateSerialNumber">Serial number of the revoked certificate</param>
		/// <param name="revocationDate">Revocation date</param>
		/// <param name="reason">Revocation reason</param>
		public void AddEntry(BigInteger certificateSerialNumber, DateTimeOffset revocationDate, RevocationReasons reason = RevocationReasons.Unspecified) {
			_entries.Add(
				new CrlEntry
				{
					CertificateSerialNumber = certificateSerialNumber,
					RevocationDate = revocationDate,
					Reason = reason
				}
			);
		}

		private struct CrlEntry {
			public BigInteger CertificateSerialNumber { get; set; }
			public DateTimeOffset RevocationDate { get; set; }
			public RevocationReasons Reason { get; set; }
		}

		/// <summary>
		/// Generate the to-be-signed bytes of the certificate, without the final signature.
		/// </summary>
		/// <returns>A byte array containing the to-be-signed bytes of the CRL.</returns>
		public byte[] GenerateToSignBytes() {
			// No key is needed here since nothing is signed yet; the body is rebuilt on every
			// call.
			verifyParameters(false);
			genTbsCertList();
			return _tbsCertList.GetEncoded();
		}

		/// <summary>
		/// Generate a CRL.
		/// </summary>
		/// <returns>The generated CRL</returns>
		public Crl Generate() {
			verifyParameters(true);

			// A body already built by GenerateToSignBytes or given with a precomputed signature is
			// reused, so the signed bytes match exactly.
			if(_tbsCertList == null) {
				genTbsCertList();
			}

			byte[] signature;
			if(_preComputedSignature != null) {
				signature = _preComputedSignature;
			} else {
				signature = _issuerWithKey.SignData(
					_signatureAlg,
					_tbsCertList.GetEncoded()
				);
			}

			// Certificate list order: body, algorithm, signature. Decoding the result validates it
			// and requires nextUpdate.
			var seq = new BC.Asn1.Asn1EncodableVector();
			seq.AddObject(_tbsCertList);
			seq.AddObject(_signatureAlg.GetAsn1());
			seq.AddObject(new BC.Asn1.DerBitString(signature));

			return Crl.Decode(new BC.Asn1.DerSequence(seq).GetDerEncoded());
		}

		private void genTbsCertList() {
			var builder = new BC.Asn1.X509.V2TbsCertListGenerator();
			builder.SetSignature(_signatureAlg.GetAsn1());
			builder.SetIssuer(_issuer.SubjectName.Asn1Object);
			// Both dates are known non-null here because verifyParameters checks them before
			// building.
			builder.SetThisUpdate(_thisUpdate.Value.ToBCTime());
			builder.SetNextUpdate(_nextUpdate.Value.ToBCTime());

			// Entries
			foreach(var entry in _entries) {
				// The reason is always written into the entry, including Unspecified.
				builder.AddCrlEntry(
					entry.CertificateSerialNumber.ToDerInteger(),
					entry.RevocationDate.ToBCTime(),
					(int)entry.Reason
				);
			}

			var extensionsBuilder = new BC.Asn1.X509.X509ExtensionsGenerator();
			{
				// Authority Key Identifier (Subject Key Id from issuer)
				var subjectKeyId = _issuer.GetOrGenerateSubjectKeyIdentifier();
				extensionsBuilder.AddExtension(
					new BC.Asn1.DerObjectIdentifier(Oids.X509ExtensionAuthorityKeyIdentifier),
					false,
					new BC.Asn1.X509.AuthorityKeyIdentifier(subjectKeyId)
				);

				// CRL number
				extensionsBuilder.AddExtension(
					new BC.Asn1.DerObjectIdentifier(Oids.X509ExtensionCrlNumber),
						false,
					_serialNumber.Value.ToDerInteger()
				);

				builder.SetExtensions(extensionsBuilder.Generate());

				_tbsCertList = builder.GenerateTbsCertList();
			}
		}

		private void verifyParameters(bool withIssuerKey) {
			LicenseManager.Check(Features.CA);

			// missing essential components
			if(_tbsCertList == null) {
				// ThisUpdate
				if(_thisUpdate == null)
					throw new InvalidOperationException(Resources.ErrorCrlGenThisUpdateNull);
				// NextUpdate
				if(_nextUpdate == null)
					throw new InvalidOperationException(Resources.ErrorCrlGenNextUpdateNull);
				// SerialNumber
				if(_serialNumber == null)
					throw new InvalidOperationException(Resources.ErrorCrlGenSerialNumberNull);

				// Issuer cert
				if(_issuerWithKey == null && _issuer == null)
					throw new InvalidOperationException(Resources.ErrorCrlGenIssuerNull);

				// Sig alg
				if(_signatureAlg == null)
					throw new InvalidOperationException(Resources.ErrorCrlGenSignatureAlgNull);
				// The algorithm must fit the issuer's key type, or the signature would not verify
				// with the issuer certificate.
				if(_signatureAlg.PKAlgorithm != _issuer.SubjectPKAlgorithm)
					throw new InvalidOperationException(Resources.ErrorCrlGenSignatureAlgMismatch);
			}

			// needs key and none given?
			if(withIssuerKey && _issuerWithKey == null && _preComputedSignature == null) {
				throw new InvalidOperationException(Resources.ErrorCrlGenSignatureKeyNull);
			}
		}
	}
}
