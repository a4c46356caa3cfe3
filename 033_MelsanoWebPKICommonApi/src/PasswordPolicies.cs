using System;

namespace Melsano.WebPki.CommonApi
{

    /// <summary>
    /// Define password policy.
    /// </summary>
    [Flags]
    public enum PasswordPolicies
    {
        /// <summary>
        /// Have at least 8 characters, contain any letter and digit.
        /// </summary>
        LettersAndNumbers = 1,
        /// <summary>
        /// Have at least 8 characters, contain any letter and digit, and contain both upper case and lower case.
        /// </summary>
        UpperAndLowerCase = 2,
        /// <summary>
        /// Have at least 8 characters, contain any letter and digit, and contain both upper case and lower case and special characters (#@$!%&amp;*+?)
        /// </summary>
        SpecialCharacters = 4
    }
}
