using System;

namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Flags let levels combine, for example Standard | Pro = 5; Undefined is 0.
    /// </summary>
    [Flags]
    public enum ProductLevels
    {
        Undefined = 0,
        /// <summary>
        /// Web PKI Desktop device license
        /// </summary>
        Standard = 1,
        /// <summary>
        /// Web PKI service license for certification authority
        /// </summary>
        CA = 2,
        Pro = 4,

        // Names the native hosts' commands and licence checks use for the same levels.
        None = Undefined,
        AuthenticationOnly = Standard,
        Signer = Standard,
        CertificationAuthority = CA
    }
}
