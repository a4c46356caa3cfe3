/*
 * Fetches a CRL for an issuer from a URI, bounded by issue date and either expiry or a later issue
 * date, within a timeout.
 */
using System;

namespace Melsano.Pki.Stores {
	public interface ICrlStore {
		Crl GetExpiringAfter(
			Uri uri,
			Name issuer,
			DateTimeOffset issuedBefore,
			DateTimeOffset expiringAfter,
			TimeSpan timeout);

		Crl GetIssuedAfter(
			Uri uri,
			Name issuer,
			DateTimeOffset issuedBefore,
			DateTimeOffset issuedAfter,
			TimeSpan timeout);
		
	}
}
