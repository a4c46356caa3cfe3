/*
 * Each member's EnumMember text equals its name, and Violation.CodeEnum parses by name, so
 * renaming a member changes which Code strings it recognizes. Values run from 1 to 22 in list
 * order and do not track the digits in the name: DV020 is 9 and DV041 is 18.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    public enum ViolationCode
    {
        [EnumMember(Value = "DV010")]
        DV010 = 1,
        [EnumMember(Value = "DV011")]
        DV011 = 2,
        [EnumMember(Value = "DV012")]
        DV012 = 3,
        [EnumMember(Value = "DV013")]
        DV013 = 4,
        [EnumMember(Value = "DV014")]
        DV014 = 5,
        /// <summary>
        /// The codes skip numbers, so DV015, DV019 and DV023 are absent; such a code yields null
        /// from Violation.CodeEnum.
        /// </summary>
        [EnumMember(Value = "DV016")]
        DV016 = 6,
        [EnumMember(Value = "DV017")]
        DV017 = 7,
        [EnumMember(Value = "DV018")]
        DV018 = 8,

        [EnumMember(Value = "DV020")]
        DV020 = 9,
        [EnumMember(Value = "DV021")]
        DV021 = 10,
        [EnumMember(Value = "DV022")]
        DV022 = 11,
        [EnumMember(Value = "DV024")]
        DV024 = 12,
        
        [EnumMember(Value = "DV030")]
        DV030 = 13,
        [EnumMember(Value = "DV031")]
        DV031 = 14,
        [EnumMember(Value = "DV032")]
        DV032 = 15,
        [EnumMember(Value = "DV033")]
        DV033 = 16,
        [EnumMember(Value = "DV034")]
        DV034 = 17,
        
        [EnumMember(Value = "DV041")]
        DV041 = 18,
        [EnumMember(Value = "DV042")]
        DV042 = 19,
        [EnumMember(Value = "DV043")]
        DV043 = 20,
        [EnumMember(Value = "DV044")]
        DV044 = 21,
        [EnumMember(Value = "DV045")]
        DV045 = 22,
    }
}
