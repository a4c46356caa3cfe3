/*
 * Options for where an XML signature is inserted relative to a target element. Values are pinned
 * from 1 to 4, and AppendToRoot continues implicitly at 5 after PrependSibling.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum XadesInsertionOptions
    {
        [Code("APP_CHLD")]
        AppendChild = 1,

        [Code("PRE_CHLD")]
        PrependChild = 2,

        [Code("APP_SIBL")]
        AppendSibling = 3,

        [Code("PRE_SIBL")]
        PrependSibling = 4,
        // Members the site uses that this version lacked (appended).
        [Melsano.DataAnnotations.Code("ATR")]
        AppendToRoot,
        [Melsano.DataAnnotations.Code("ATS")]
        AppendToSignatureElement,
        /// <summary>
        /// Child (7) and Sibling (10) carry no Code attribute, unlike the other members.
        /// </summary>
        Child,
        [Melsano.DataAnnotations.Code("EST")]
        EnvelopedSignatureTransformOnRoot,
        [Melsano.DataAnnotations.Code("ENV")]
        EnvelopedSignatureTransformOnSignatureElement,
        Sibling
    }
}
