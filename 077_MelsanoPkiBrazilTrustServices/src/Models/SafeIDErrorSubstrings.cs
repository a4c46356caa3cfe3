/*
 * Holds two constant strings about client credentials, and the first one has an accented
 * character, so the file encoding matters.
 */
namespace Melsano.Pki.BrazilTrustServices.Models
{
    internal static class SafeIDErrorSubstrings
    {
        public const string BadClientCredentials = "Credenciais inválidas";
        public const string CheckClientCredentials = "Verifique o client_id e client_secret";
    }
}
