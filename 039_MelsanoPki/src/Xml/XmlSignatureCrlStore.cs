/*
 * Answers CRL lookups only from the CRLs embedded in the signature's revocation values, and never
 * uses location or clockTolerance. Each lookup returns the first CRL with an equivalent issuer
 * that was issued before instant, or null if none matches.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Melsano.Pki;
using Melsano.Pki.Stores;

namespace Melsano.Pki.Xml
{
	/// <summary>
	/// A CRL store that uses the CRLs of a <see cref="XmlSignature" />.
	/// </summary>
	internal class XmlSignatureCrlStore : ICrlStore
	{
		private XmlSignature sig;

		public XmlSignatureCrlStore(XmlSignature sig)
		{
			this.sig = sig;
		}

		public Crl GetExpiringAfter(Uri location, Name issuerName, DateTimeOffset instant, DateTimeOffset notExpiringAfter, TimeSpan clockTolerance)
		{
			return sig.RevocationValues.Crls
				.FirstOrDefault(c => c.IssuerName.IsEquivalent(issuerName) && c.ThisUpdate < instant && c.NextUpdate > notExpiringAfter);
		}

		/// <summary>
		/// Here notExpiringAfter bounds ThisUpdate, not NextUpdate: if it is 10:00, a CRL issued at
		/// 11:00 qualifies only when instant is later than 11:00.
		/// </summary>
		public Crl GetIssuedAfter(Uri location, Name issuerName, DateTimeOffset instant, DateTimeOffset notExpiringAfter, TimeSpan clockTolerance)
		{
			return sig.RevocationValues.Crls
				.FirstOrDefault(c => c.IssuerName.IsEquivalent(issuerName) && c.ThisUpdate < instant && c.ThisUpdate > notExpiringAfter);
		}

	}

}
