using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Representação textual da probabilidade
    /// </summary>
    public enum Probabilidade
    {
        /// <summary>
        /// Members run from lowest to highest, so numeric order follows strength. The EnumMember
        /// text includes the word "probabilidade".
        /// </summary>
        [EnumMember(Value = "Baixíssima probabilidade")]
        Baixissima,
        [EnumMember(Value = "Baixa probabilidade")]
        Baixa,
        [EnumMember(Value = "Alta probabilidade")]
        Alta,
        [EnumMember(Value = "Altíssima probabilidade")]
        Altissima,
        // Members the site reads that this version lacked (appended, so the values above keep
        // their numbers; the site parses them by name).
        Conclusiva,
        Media
    }
}
