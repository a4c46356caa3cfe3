/*
 * Overall invoice states, read by name; Error, the first member, is also the value a missing
 * status key leaves.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.NFEio.Client.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ServiceInvoiceStatus
    {
        Error,

        None,

        Created,

        Issued,

        Cancelled,
    }
}
