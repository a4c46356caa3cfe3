/*
 * Compile-time key strings and the "{cspNonce}" placeholder token, all internal to this assembly.
 */
namespace Melsano.Commons.SecurityHeaders;

internal static class Constants
{
    internal const string PolicySetNameKey = "Melsano.Commons.SecurityHeaders.PolicySetName";
    internal const string CspNonceKey = "Melsano.Commons.SecurityHeaders.CspNonce";
    internal const string CspNoncePlaceholder = "{cspNonce}";
}
