namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Reasons why a new password is invalid according to KMIP/KHSM password rules
/// </summary>
public enum KmipInvalidPasswordReasons
{
    /// <summary>
    /// Less than {}chars, more than {0}chars
    /// </summary>
    InvalidLength = 0,

    /// <summary>
    /// At least {}special charactes are needed
    /// </summary>
    InvalidNumberOfSpecialCharacters = 1,

    /// <summary>
    /// At least {} uppercase letters are needed
    /// </summary>
    InvalidNumberOfUppercaseCharacters = 2,

    /// <summary>
    /// At least {} lowercase letters are needed
    /// </summary>
    InvalidNumberOfLowercaseCharacters = 3,

    /// <summary>
    /// At least {} digits are needed
    /// </summary>
    InvalidNumberOfDigitCharacters = 4
}
