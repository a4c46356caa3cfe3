/*
 * Finger positions written as uppercase EnumMember text through StringEnumConverter. The member
 * names drop the "Dedo" prefix that Posicao uses, and the wire text follows the same shorter form,
 * such as "MEDIO_DIREITO".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Posição da biometria digital utilizada.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum PosicaoV5
    {
        /// <summary>
        /// Values start at 1, so each member is its Posicao counterpart plus one. For example,
        /// PolegarEsquerdo is 5 in Posicao and 6 here, so a plain cast between them shifts the
        /// finger.
        /// </summary>
        [EnumMember(Value = "POLEGAR_DIREITO")]
        PolegarDireito = 1,
        [EnumMember(Value = "INDICADOR_DIREITO")]
        IndicadorDireito = 2,
        [EnumMember(Value = "MEDIO_DIREITO")]
        MedioDireito = 3,
        [EnumMember(Value = "ANELAR_DIREITO")]
        AnelarDireito = 4,
        [EnumMember(Value = "MINIMO_DIREITO")]
        MinimoDireito = 5,
        [EnumMember(Value = "POLEGAR_ESQUERDO")]
        PolegarEsquerdo = 6,
        [EnumMember(Value = "INDICADOR_ESQUERDO")]
        IndicadorEsquerdo = 7,
        [EnumMember(Value = "MEDIO_ESQUERDO")]
        MedioEsquerdo = 8,
        [EnumMember(Value = "ANELAR_ESQUERDO")]
        AnelarEsquerdo = 9,
        [EnumMember(Value = "MINIMO_ESQUERDO")]
        MinimoEsquerdo = 10
    }
}
