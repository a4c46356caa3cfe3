using System;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using BcX509 = Org.BouncyCastle.Asn1.X509;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// Builds an OCSP request (RFC 6960) for certificates. Each certificate is identified by
	/// SHA-1 hashes of its issuer's name and key and its serial number, so the issuer must be
	/// known.
	/// </summary>
	internal class OcspRequestGenerator {
		private readonly List<Request> requests = new List<Request>();
		private long? nonce;

		public void AddRequest(Certificate certificate) {
			var issuer = certificate.Issuer;
			if (issuer == null) {
				throw new InvalidOperationException("The issuer of the certificate is needed to request its OCSP status");
			}
			requests.Add(new Request(certID(
				DigestAlgorithm.SHA1.ComputeHash(issuer.SubjectName.EncodedValue),
				DigestAlgorithm.SHA1.ComputeHash(issuer.SubjectPublicKey.GetKeyData()),
				new BC.Math.BigInteger(certificate.SerialNumber.ToByteArray(true, true))), null));
		}

		/// <summary>
		/// Adds a request that names no real certificate (hashes of nothing, serial number 0), to
		/// test a responder.
		/// </summary>
		public void DummyRequest() {
			var emptyHash = DigestAlgorithm.SHA1.ComputeHash(new byte[0]);
			requests.Add(new Request(certID(emptyHash, emptyHash, BC.Math.BigInteger.Zero), null));
		}

		public void SetNonce(long nonce) {
			this.nonce = nonce;
		}

		public OcspRequest Generate() {
			BcX509.X509Extensions extensions = null;
			if (nonce != null) {
				var ext = new Dictionary<DerObjectIdentifier, BcX509.X509Extension>();
				ext.Add(OcspObjectIdentifiers.PkixOcspNonce, new BcX509.X509Extension(false, new DerOctetString(new DerOctetString(BitConverter.GetBytes(nonce.Value)))));
				extensions = new BcX509.X509Extensions(ext);
			}
			var tbs = new TbsRequest(null, new DerSequence(requests.ToArray()), extensions);
			return new OcspRequest(tbs, null);
		}

		private static CertID certID(byte[] issuerNameHash, byte[] issuerKeyHash, BC.Math.BigInteger serialNumber) {
			return new CertID(DigestAlgorithm.SHA1.GetAsn1(), new DerOctetString(issuerNameHash), new DerOctetString(issuerKeyHash), new DerInteger(serialNumber));
		}
	}

	/// <summary>
	/// A decoded OCSP request.
	/// </summary>
	internal class PkiOcspReq : BC.Ocsp.OcspReq {
		public PkiOcspReq(byte[] request) : base(request) {
		}
	}
}
