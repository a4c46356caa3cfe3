using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
    /// <summary>
    /// Kinds of items of a security context; the one-letter code is what the site stores (SecurityContextItem.TypeCode).
    /// </summary>
    public enum SecurityContextItemTypes
    {
        [Code("R")]
        TrustedRoot = 1,

        [Code("T")]
        TrustServiceList,

        [Code("C")]
        X509Certificate,
    }
}
