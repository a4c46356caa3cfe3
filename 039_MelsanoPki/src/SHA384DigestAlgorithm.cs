using System.Security.Cryptography;

using Org.BouncyCastle.Asn1.X509;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// The digest algorithm SHA-384.
	/// </summary>
	internal class SHA384DigestAlgorithm : DigestAlgorithm {

		public override string Name {
			get { return "SHA-384"; }
		}

		public override string Oid {
			get { return Oids.SHA384; }
		}

		public override int ByteLength {
			get { return 384 / 8; }
		}

		public override HashAlgorithm GetCsp() {
			return System.Security.Cryptography.SHA384.Create();
		}

		public override HashAlgorithmName HashAlgorithmName {
			get { return HashAlgorithmName.SHA384; }
		}

		public override string XmlUri {
			get { return "http://www.w3.org/2001/04/xmldsig-more#sha384"; }
		}

		internal override AlgorithmIdentifier GetAsn1() {
			// Like MD5, the parameters are an explicit ASN.1 NULL.
			return new AlgorithmIdentifier(new BC.Asn1.DerObjectIdentifier(Oid), BC.Asn1.DerNull.Instance);
		}
	}
}
