/*
 * Kinds of XML signature the controller can start, numbered from 1, each tagged with a
 * three-letter code.
 */
using Melsano.DataAnnotations;
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes {

	public enum XmlSignatureTypes {

		[Code("ELM")]
		XmlElement = 1,

		[Code("FUL")]
		FullXml = 2,

		[Code("OLN")]
		OnlineResource = 3,

		[Code("DET")]
		DetachedResource = 4
	}
}
