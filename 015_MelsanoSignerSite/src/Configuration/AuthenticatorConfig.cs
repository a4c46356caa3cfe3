/*
 * Holds authenticator code settings, defaulting to SHA-1, 6 digits and a 30-second period, plus a
 * token auth time check that is on by default with 90.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration
{
    public class AuthenticatorConfig
    {
        public AuthenticatorHashAlgorithmTypes HashAlgorithm { get; set; } = AuthenticatorHashAlgorithmTypes.Sha1;
        public int NumberOfDigits { get; set; } = 6;
        public int PeriodInSeconds { get; set; } = 30;

        public bool TokenAuthTimeValidationEnabled { get; set; } = true;
        public int? TokenAuthTimeValidation { get; set; } = 90;
    }
}
