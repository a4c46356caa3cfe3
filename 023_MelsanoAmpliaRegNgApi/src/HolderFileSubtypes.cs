/*
 * Document subtypes numbered 1 to 11, each paired with a short code through the Code attribute. A
 * member's name and its code need not match.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api 
{
    public enum HolderFileSubtypes
    {
        [Code("RG")] Rg = 1,
        [Code("CNH")] Cnh = 2,
        [Code("DNI")] Dni = 3,
        [Code("CTPS")] CTPS = 4,
        [Code("PAS")] Passport = 5,
        [Code("RNE")] RNE = 6,
        [Code("CNI")] CIN = 7,
        [Code("OAB")] OAB = 8,
        [Code("CRC")] CRC = 9,
        [Code("CRM")] CRM = 10,
        [Code("PROFLIC")] ProfessionalLicense = 11
    }
}
