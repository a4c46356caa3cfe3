/*
 * Values rise from 0 to 3, Baixissima to Altissima, so numeric comparisons order them; the wire
 * text is the EnumMember phrase, not the member name.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    public enum Probabilidade
    {
        [EnumMember(Value = "Baixíssima probabilidade")]
        Baixissima = 0,
        [EnumMember(Value = "Baixa probabilidade")]
        Baixa = 1,
        [EnumMember(Value = "Alta probabilidade")]
        Alta = 2,
        [EnumMember(Value = "Altíssima probabilidade")]
        Altissima = 3
    }
}
