/*
 * Lists client operating systems; the StringEnumConverter makes Newtonsoft.Json read and write
 * member names rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Isla.Api.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OperatingSystems
    {
        /// <summary>
        /// Unknown is 0, the value an unset field of this type takes.
        /// </summary>
        Unknown = 0
        , Android = 1
        , iOS = 2
    }
}
