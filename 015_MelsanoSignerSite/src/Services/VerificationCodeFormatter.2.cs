/*
 * Formats a code for display. A 32-character GUID string becomes hyphenated GUID text, and any
 * other code is split into four equal groups joined by hyphens.
 */
namespace Melsano.Signer.Site.Services;

using System;
using System.Linq;

/// <summary>
/// Formats notification verification codes.
/// </summary>
public class VerificationCodeFormatter : IVerificationCodeFormatter {
    private const int GuidDefaultLength = 32;
    private const int VerificationCodeGroups = 4;

    /// <inheritdoc />
    public string Format(string code) {
        if (code.Length == GuidDefaultLength && Guid.TryParse(code, out Guid guid)) {
            return guid.ToString();
        }

        // Integer division drops the remainder: a 10-character code gives four 2-character groups
        // and omits its last two characters.
        int charsPerGroup = code.Length / VerificationCodeGroups;

        return string.Join("-",
            Enumerable.Range(0, VerificationCodeGroups)
                .Select(g => code.Substring(g * charsPerGroup, charsPerGroup))
        );
    }
}
