using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Sex written as full uppercase words. Feminino is 1 in Sexo but 2 here, so a numeric cast
    /// swaps the two.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SexoV5
    {

        [EnumMember(Value = "MASCULINO")]
        Masculino = 1,
        [EnumMember(Value = "FEMININO")]
        Feminino = 2,
        [EnumMember(Value = "OUTRO")]
        Outro = 3
    }
}
