/*
 * Enums for session kinds and identifier kinds, both starting at 1. The StringEnumConverter
 * attribute makes JSON carry member names such as "SingleSignature" instead of numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Cloudhub.Api
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum TrustServiceSessionTypes
    {
        SingleSignature = 1,
        MultiSignature = 2,
        SignatureSession = 3,
        AuthenticationSession = 4,
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum IdentifierTypes
    {
        CPF = 1,
        CNPJ = 2,
        TaxId = 3,
    }
}
