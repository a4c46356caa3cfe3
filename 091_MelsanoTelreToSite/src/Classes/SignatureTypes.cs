/*
 * Signature formats Pades, Cades and Xml, numbered from 1, each with a one-letter code.
 */
using Melsano.DataAnnotations;
using Melsano.Pki;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes {
	public enum SignatureTypes {

		[Code("P")]
		Pades = 1,

		[Code("C")]
		Cades = 2,

		[Code("X")]
		Xml = 3
	}
}
