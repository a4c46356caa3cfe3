/*
 * Numeric values and wire codes are offset by one: Inexistente is 1 but travels as "0", and
 * EmEmissao is 3 but travels as "2".
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    public enum SituacaoCnh
    {
        [EnumMember(Value = "0")]
        Inexistente = 1,

        [EnumMember(Value = "1")]
        EmissaoAutorizada = 2,

        [EnumMember(Value = "2")]
        EmEmissao = 3,

        [EnumMember(Value = "3")]
        Emitida = 4,

        [EnumMember(Value = "4")]
        Confirmada = 5,

        [EnumMember(Value = "5")]
        ModeloAntigo = 6,

        [EnumMember(Value = "6")]
        Alterada = 7,
        
        /// <summary>
        /// From here the wire codes switch from digits to the letters A, B and Z, while the numeric
        /// values continue at 8–10.
        /// </summary>
        [EnumMember(Value = "A")]
        CanceladaErroDetran = 8,

        [EnumMember(Value = "B")]
        CanceladaErroGrafica = 9,

        [EnumMember(Value = "Z")]
        CanceladaOutrosMotivos = 10,
    }
}
