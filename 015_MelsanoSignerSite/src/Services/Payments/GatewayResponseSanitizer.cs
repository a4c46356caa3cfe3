using System.Text.RegularExpressions;

namespace Melsano.Signer.Site.Services.Payments;

/// <summary>
/// Scrubs sensitive data out of gateway responses before they are persisted to storage.
/// </summary>
public static class GatewayResponseSanitizer
{
    /// <summary>
    /// Matches runs of 13 or more digits, possibly separated by spaces or dashes.
    /// PAN take physical forms such as 4111111111111111, or in groups of a certain amount: 4111-1111-1111-1111 or 4111 1111 1111 1111
    /// </summary>
    private static readonly Regex cardNumberRegex = new(
        @"(?<!\d)(?<!\d[ -])\d(?:[ -]?\d){12,}(?![ -]?\d)",
        RegexOptions.Compiled);

    /// <summary>
    /// Matches the value of a card-data JSON property, when a gateway echoes request data back in an error.
    /// The value is matched while it is still a plain token ending at the next quote.
    /// </summary>
    private static readonly Regex secretJsonValueRegex = new(
        @"(""(?:token|api_token|api_key|access_token|card_hash|cvv|ccv|security_code)""\s*:\s*)""[^""]*""",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>The maximum length of a sanitized response.</summary>
    public const int MaxLength = 8192;

    /// <summary>
    /// Redacts card numbers and card data secrets and truncates the response to <see cref="MaxLength"/> characters.
    /// </summary>
    /// <param name="raw">The raw gateway response body.</param>
    /// <returns>The sanitized response, or <c>null</c> when <paramref name="raw"/> is <c>null</c>.</returns>
    public static string? Sanitize(string? raw)
    {
        if (raw == null)
        {
            return null;
        }

        // Secret JSON values are masked before card numbers, so a long numeric token is replaced
        // whole instead of keeping its last four digits.
        var sanitized = secretJsonValueRegex.Replace(raw, "$1\"***\"");

        // keep the last four digits for identifiability
        sanitized = cardNumberRegex.Replace(sanitized, match =>
        {
            // Example: "4111-1111-1111-1111" becomes "************1111". A match always holds at
            // least 13 digits, so the last-four slice is in range.
            var digits = Regex.Replace(match.Value, @"\D", "");
            return new string('*', 12) + digits[^4..];
        });

        // Truncation runs last because masking changes length (a 13-digit run grows to 16
        // characters), and cutting first could leave a partial number too short to match.
        return sanitized.Length <= MaxLength ? sanitized : sanitized[..MaxLength];
    }
}
