/*
 * One URI with its access type, consumed by EncodeAuthorityInfoAccess.
 */
using System;

namespace Melsano.Pki.Issuer
{
	internal class AiaEntry
	{
		public Uri Uri { get; set; }
		public AiaTypes Type { get; set; }
	}
}
