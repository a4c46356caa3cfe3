/*
 * Twenty-seven two-letter members with values pinned from 1 to 27. Each has a Code attribute equal
 * to its own name, so the name and the code give the same text. Numbering follows declaration
 * order, not alphabetical order: AP is 3 and AM is 4, so look values up rather than infer them
 * from the name. No member has value 0, so the default value matches none.
 */
using Melsano.DataAnnotations;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;


namespace Melsano.Signer.Api
{
    public enum UF
    {
        [Code("AC")]
        AC = 1,

        [Code("AL")]
        AL = 2,

        [Code("AP")]
        AP = 3,

        [Code("AM")]
        AM = 4,

        [Code("BA")]
        BA = 5,

        [Code("CE")]
        CE = 6,

        [Code("DF")]
        DF = 7,

        [Code("ES")]
        ES = 8,

        [Code("GO")]
        GO = 9,

        [Code("MA")]
        MA = 10,

        [Code("MT")]
        MT = 11,

        [Code("MS")]
        MS = 12,

        [Code("MG")]
        MG = 13,

        [Code("PA")]
        PA = 14,

        [Code("PB")]
        PB = 15,

        [Code("PR")]
        PR = 16,

        [Code("PE")]
        PE = 17,

        [Code("PI")]
        PI = 18,

        [Code("RJ")]
        RJ = 19,

        [Code("RN")]
        RN = 20,

        [Code("RS")]
        RS = 21,

        [Code("RO")]
        RO = 22,

        [Code("RR")]
        RR = 23,

        [Code("SC")]
        SC = 24,

        [Code("SP")]
        SP = 25,

        [Code("SE")]
        SE = 26,

        [Code("TO")]
        TO = 27
    }
}
