/*
 * Each member's EnumMember text equals its name, so name-based parsing and EnumMember-based
 * serialization produce the same two-letter string. Values run from 1 to 27 in the listed order,
 * and 0 names no member. Properties typed Uf are declared nullable, so an unset value is null
 * rather than 0.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    public enum Uf
    {
        /// <summary>
        /// Values are explicit, so a new member needs its own unused number; reusing one would make
        /// two names share a value.
        /// </summary>
        [EnumMember(Value = "AC")]
        AC = 1,
        [EnumMember(Value = "AL")]
        AL = 2,
        [EnumMember(Value = "AP")]
        AP = 3,
        [EnumMember(Value = "AM")]
        AM = 4,
        [EnumMember(Value = "BA")]
        BA = 5,
        [EnumMember(Value = "CE")]
        CE = 6,
        [EnumMember(Value = "DF")]
        DF = 7,
        [EnumMember(Value = "ES")]
        ES = 8,
        [EnumMember(Value = "GO")]
        GO = 9,
        [EnumMember(Value = "MA")]
        MA = 10,
        [EnumMember(Value = "MT")]
        MT = 11,
        [EnumMember(Value = "MS")]
        MS = 12,
        [EnumMember(Value = "MG")]
        MG = 13,
        [EnumMember(Value = "PA")]
        PA = 14,
        [EnumMember(Value = "PB")]
        PB = 15,
        [EnumMember(Value = "PR")]
        PR = 16,
        [EnumMember(Value = "PE")]
        PE = 17,
        [EnumMember(Value = "PI")]
        PI = 18,
        [EnumMember(Value = "RJ")]
        RJ = 19,
        [EnumMember(Value = "RN")]
        RN = 20,
        [EnumMember(Value = "RS")]
        RS = 21,
        [EnumMember(Value = "RO")]
        RO = 22,
        [EnumMember(Value = "RR")]
        RR = 23,
        [EnumMember(Value = "SC")]
        SC = 24,
        [EnumMember(Value = "SP")]
        SP = 25,
        [EnumMember(Value = "SE")]
        SE = 26,
        [EnumMember(Value = "TO")]
        TO = 27
    }
}
