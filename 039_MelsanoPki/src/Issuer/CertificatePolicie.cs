/*
 * Policy OID plus optional CPS URI and notices for EncodeCertificatePolicies.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Pki.Issuer
{
	internal class CertificatePolicie
	{
		public string Oid { get; set; }
		public Uri CpsUri { get; set; }
		public IEnumerable<string> UserNotices { get; set; }
	}
}
