using System;

namespace Melsano.PgccService.OpenConsent
{
    /// <summary>OpenConsent access token with its lifetime</summary>
    internal class OpenConsentAccessToken
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="value">Token value</param>
        /// <param name="lifetime">Token cache lifetime (already considering the renewal margin)</param>
        public OpenConsentAccessToken(string value, TimeSpan lifetime)
        {
            // Lifetime already has the renewal margin taken off. Zero means the token is used only
            // by the call that obtained it.
            Value = value;
            Lifetime = lifetime;
        }

        /// <summary>Token value</summary>
        public string Value { get; }

        /// <summary>Token cache lifetime</summary>
        public TimeSpan Lifetime { get; }
    }
}
