using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;

using Melsano.Pki.Stores;
using Melsano.Pki.Cades;
using BC = Org.BouncyCastle;

namespace Melsano.Pki {
	/// <summary>
	/// The digest algorithm MD5.
	/// </summary>
	internal class MD5DigestAlgorithm : DigestAlgorithm {

		/// <summary>
		/// Creates a new instance of <see cref="MD5DigestAlgorithm"/>.
		/// </summary>
		public MD5DigestAlgorithm() {
		}

		/// <summary>
		/// Gets the canonical algorithm name.
		/// </summary>
		public override string Name {
			get { return "MD5"; }
		}


		/// <summary>
		/// Gets the OID.
		/// </summary>
		public override string Oid {
			get { return Oids.MD5; }
		}


		/// <summary>
		/// Gets the length in bytes of a digest produced with this algorithm.
		/// </summary>
		public override int ByteLength {
			// 128 bits is 16 bytes.
			get { return 128 / 8; }
		}


		/// <summary>
		/// Gets a <see cref="HashAlgorithm"/> for this algorithm.
		/// </summary>
		public override HashAlgorithm GetCsp() {
			// A new instance is returned on each call; the caller owns and disposes it.
			return new MD5CryptoServiceProvider();
		}


		/// <summary>
		/// Gets an instance of <see cref="HashAlgorithmName"/> with the correct digest algorithm name.
		/// </summary>
		public override HashAlgorithmName HashAlgorithmName {
			get {
				return HashAlgorithmName.MD5;
			}
		}


		/// <summary>
		/// Gets the URI that identifies this digest algorithm on XMLDSIG.
		/// </summary>
		public override string XmlUri {
			// Must match the URI exactly as it appears in XML signature documents.
			get { return "http://www.w3.org/2001/04/xmldsig-more#md5"; }
		}


		/// <summary>
		/// Gets the ASN.1 object identifying this algorithm.
		/// </summary>
		/// <returns></returns>
		internal override AlgorithmIdentifier GetAsn1() {
			// Parameters are encoded as an explicit ASN.1 NULL rather than being omitted.
			return new AlgorithmIdentifier(new BC.Asn1.DerObjectIdentifier(Oid), BC.Asn1.DerNull.Instance);
		}
	}

}
