/*
 * Nationality of the license holder, written as uppercase EnumMember text. Its numbers 1 to 4 line
 * up member for member with Nacionalidade.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Nacionalidade do titular na CNH
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum NacionalidadeV5
    {
        [EnumMember(Value = "BRASILEIRO")]
        Brasileiro = 1,
        [EnumMember(Value = "BRASILEIRO_NATURALIZADO")]
        BrasileiroNaturalizado = 2,
        [EnumMember(Value = "ESTRANGEIRO")]
        Estrangeiro = 3,
        /// <summary>
        /// The wire text is set here and not by the member name, so renaming the member leaves the
        /// JSON unchanged.
        /// </summary>
        [EnumMember(Value = "BRASILEIRO_NASCIDO_EXTERIOR")]
        BrasileiroNascidoExterior = 4
    }
}
