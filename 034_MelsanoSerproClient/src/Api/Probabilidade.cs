/*
 * Ranks probability from lowest to highest with Portuguese labels as EnumMember text. There is no
 * JsonConverter attribute here, so those labels are used only when a string converter comes from
 * serializer settings.
 */
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

public enum Probabilidade
{
    [EnumMember(Value = "Baixíssima probabilidade")]
    Baixissima,

    [EnumMember(Value = "Baixa probabilidade")]
    Baixa,

    [EnumMember(Value = "Alta probabilidade")]
    Alta,

    [EnumMember(Value = "Altíssima probabilidade")]
    Altissima,
}
