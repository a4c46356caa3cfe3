/*
 * Environment an invoice belongs to, read and written in JSON by member name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.NFEio.Client.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EnvironmentTypes
    {
        Development,
        Production,
        Staging,
    }
}
