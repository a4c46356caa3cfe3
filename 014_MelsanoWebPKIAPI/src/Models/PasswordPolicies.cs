/*
 * These are [Flags] values 1, 2 and 4 that combine; for example, 3 is LettersAndNumbers plus
 * UpperAndLowerCase.
 */
using Melsano.Pki;
using System;

namespace Melsano.WebPKI.API.Models {
    [Flags]
    public enum PasswordPolicies {
        LettersAndNumbers = 1,

        UpperAndLowerCase = 2,

        SpecialCharacters = 4
    }
}
