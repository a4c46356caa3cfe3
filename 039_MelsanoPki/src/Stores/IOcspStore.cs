/*
 * Internal lookup of an OCSP response for a certificate at a given date.
 */
using System;

namespace Melsano.Pki.Stores {
	internal interface IOcspStore {
		Ocsp Get(Certificate certificate, DateTimeOffset date);
	}
}
