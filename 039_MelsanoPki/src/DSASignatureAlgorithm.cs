/*
 * Describes DSA combined with one digest algorithm. It maps that digest to a signature OID and an
 * XML signature URI, and hands out verification-only DSASignatureCsp objects for DSA public keys.
 */
using System;

using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	internal class DSASignatureAlgorithm : SignatureAlgorithm {
		protected DigestAlgorithm digestAlgorithm;
		
		internal DSASignatureAlgorithm(
				DigestAlgorithm digestAlgorithm
			) {
			this.digestAlgorithm = digestAlgorithm;
		}

		public override string Name {
			get { return ("DSA" + digestAlgorithm.Name); }
		}

		public override DigestAlgorithm DigestAlgorithm {
			get { return digestAlgorithm; }
		}

		public override PKAlgorithm PKAlgorithm {
			get { return PKAlgorithm.DSA; }
		}

		public override string Oid {
			get {
				// Digests compare by OID through the DigestAlgorithm == operator. Only SHA-1 and
				// SHA-256 map to an OID, and any other digest throws NotSupportedException.
				if (digestAlgorithm == DigestAlgorithm.SHA1) {
					return Oids.SHA1WithDSA;
				}
                if (digestAlgorithm == DigestAlgorithm.SHA256) {
					return Oids.SHA256WithDSA;
				}
				throw new NotSupportedException();
			}
		}
		
		public override ISignatureCsp GetCsp(PublicKey publicKey) {
			if (publicKey is DSAPublicKey) {
				return new DSASignatureCsp(digestAlgorithm, (DSAPublicKey)publicKey);
			}
			throw new NotSupportedException();
		}
		
		public override string XmlUri {
			get {
				if (digestAlgorithm == DigestAlgorithm.SHA1) {
					return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
				} else if (digestAlgorithm == DigestAlgorithm.SHA256) {
					return "http://www.w3.org/2009/xmldsig11#dsa-sha256";
				}
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Encoding to ASN.1 is not supported, so CsrGenerator.GenerateCsr, which calls GetAsn1,
		/// cannot build a request with this algorithm.
		/// </summary>
		internal override BC.Asn1.X509.AlgorithmIdentifier GetAsn1() {
			throw new NotSupportedException();
		}
	}
}
