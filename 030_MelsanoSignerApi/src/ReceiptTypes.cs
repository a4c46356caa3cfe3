using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Only one receipt kind exists; its code is upper-case, unlike the member name.
    /// </summary>
    public enum ReceiptTypes
    {
        [Code("NFSE")]
        NFSe,
        // Members the site uses that this version lacked (appended).
        ServiceInvoice
    }
}
