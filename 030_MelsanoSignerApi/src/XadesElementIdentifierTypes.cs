/*
 * Ways to identify an XML element, by id or by XPath, pinned to values 1 and 2.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    public enum XadesElementIdentifierTypes
    {
        [Code("ID")]
        Id = 1,

        [Code("XPATH")]
        XPath = 2
    }
}
