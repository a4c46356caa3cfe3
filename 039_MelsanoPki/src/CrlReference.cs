using System;
using System.Numerics;
using Org.BouncyCastle.Asn1.Esf;
using Org.BouncyCastle.Asn1.Ocsp;

namespace Melsano.Pki {
	/// <summary>
	/// Internal class to open CRL references
	/// </summary>
	public class CrlReference {
		
		/// <summary>
		/// The hash algorithm of the stored CRL
		/// </summary>
		public DigestAlgorithm HashAlgorithm { get; internal set; }
		/// <summary>
		/// The hash value of the stored CRL
		/// </summary>
		public byte[] HashValue { get; internal set; }
		/// <summary>
		/// The issuer of the stored CRL
		/// </summary>
		public Name Issuer { get; internal set; }
		/// <summary>
		/// The serial number of the stored CRL, or <c>null</c> if not available
		/// </summary>
		public BigInteger? Number { get; internal set; }
		/// <summary>
		/// The issue time of the stored CRL, or <c>null</c> if not available
		/// </summary>
		public DateTimeOffset? IssuedTime { get; internal set; }

		internal CrlReference() {
			this.Issuer = null;
			this.Number = null;
			this.IssuedTime = null;
		}

		/// <summary>
		/// Accepts any encodable that decodes as a validated CRL identifier; a wrong structure
		/// throws from the decoder.
		/// </summary>
		internal static CrlReference GetInstance(Org.BouncyCastle.Asn1.Asn1Encodable entry) {
			return GetInstance(CrlValidatedID.GetInstance(entry));
		}

		internal static CrlReference GetInstance(Org.BouncyCastle.Asn1.Esf.CrlValidatedID entry) {
			var result = new CrlReference();
			result.HashAlgorithm = DigestAlgorithm.GetInstanceByOid(entry.CrlHash.HashAlgorithm.Algorithm.Id);
			result.HashValue = entry.CrlHash.GetHashValue();
			// The identifier is optional, so Issuer, IssuedTime and Number all stay null when it
			// is absent; Number can also be null on its own.
			if(entry.CrlIdentifier != null) {
				result.IssuedTime = entry.CrlIdentifier.CrlIssuedTime;
				result.Issuer = Name.GetInstance(entry.CrlIdentifier.CrlIssuer);
				if(entry.CrlIdentifier.CrlNumber != null) {
					result.Number = entry.CrlIdentifier.CrlNumber.ToNetBigInteger();
				}
			}
			return result;
		}
	}
}
