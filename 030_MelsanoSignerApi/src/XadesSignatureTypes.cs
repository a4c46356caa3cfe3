/*
 * XAdES signature forms tied to short codes. Values start at 1, and the later members continue
 * implicitly from Detached 4 to Internally 8.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    public enum XadesSignatureTypes
    {
        [Code("FULL")]
        FullXml = 1,

        [Code("ELEM")]
        XmlElement = 2,

        [Code("F_RC")]
        FullXmlAdRc = 3,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("DET")]
        Detached,
        [Melsano.DataAnnotations.Code("ENV")]
        Enveloped,
        [Melsano.DataAnnotations.Code("ENE")]
        Enveloping,
        /// <summary>
        /// Envelopping is a distinct value (7) with its own code, not an alias of Enveloping (6).
        /// </summary>
        [Melsano.DataAnnotations.Code("ENL")]
        Envelopping,
        [Melsano.DataAnnotations.Code("INT")]
        Internally
    }
}
