/*
 * Lists the Brazilian states, each coded with its own two-letter name and numbered upward from AC,
 * which is 1.
 */
using Melsano.DataAnnotations;

namespace CyvoNex.Cadastro.Api
{
    public enum UF
    {
        /// <summary>
        /// Values follow list order, not alphabetical order: AM is 4 after AP at 3, MS is 12 after
        /// MT at 11, and TO ends at 27. Sorting the members would change stored numbers.
        /// </summary>
        [Code("AC")]
        AC = 1,
        [Code("AL")]
        AL,
        [Code("AP")]
        AP,
        [Code("AM")]
        AM,
        [Code("BA")]
        BA,
        [Code("CE")]
        CE,
        [Code("DF")]
        DF,
        [Code("ES")]
        ES,
        [Code("GO")]
        GO,
        [Code("MA")]
        MA,
        [Code("MT")]
        MT,
        [Code("MS")]
        MS,
        [Code("MG")]
        MG,
        [Code("PA")]
        PA,
        [Code("PB")]
        PB,
        [Code("PR")]
        PR,
        [Code("PE")]
        PE,
        [Code("PI")]
        PI,
        [Code("RJ")]
        RJ,
        [Code("RN")]
        RN,
        [Code("RS")]
        RS,
        [Code("RO")]
        RO,
        [Code("RR")]
        RR,
        [Code("SC")]
        SC,
        [Code("SP")]
        SP,
        [Code("SE")]
        SE,
        [Code("TO")]
        TO,
    }
}
