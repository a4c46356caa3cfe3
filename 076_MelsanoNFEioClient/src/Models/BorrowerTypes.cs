/*
 * Borrower kinds; StringEnumConverter makes them travel in JSON by name, such as "LegalEntity",
 * rather than by number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.NFEio.Client.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BorrowerTypes
    {
        Undefined,

        NaturalPerson,

        LegalEntity,

        LegalPerson,

        Company,

        Customer,
    }
}
