using System;

namespace Melsano.CrossPki
{
    /// <summary>
    /// Settings of the Cross PKI plug-in, set by the app at start.
    /// </summary>
    public static class CrossPkiConfig
    {
        /// <summary>
        /// How long a user authentication (CrossCertificateStore.SetUserAuthenticated) lets keys be used.
        /// </summary>
        public static TimeSpan UserAuthenticationTimeout { get; set; }
    }
}
