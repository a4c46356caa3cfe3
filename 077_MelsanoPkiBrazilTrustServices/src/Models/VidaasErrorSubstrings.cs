/*
 * Holds the standard OAuth error code invalid_client as a constant.
 */
namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal static class VidaasErrorSubstrings
    {
        public const string InvalidClient = "invalid_client";
    }
}
