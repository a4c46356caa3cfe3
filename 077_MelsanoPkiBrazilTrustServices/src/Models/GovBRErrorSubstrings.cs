/*
 * Holds one constant string that contains an accented character, so the file's encoding must be
 * kept intact.
 */
namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal static class GovBRErrorSubstrings
    {
        public const string InvalidUser = "Cidadão";
    }
}
