using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// BRL is the only member and, being zero, the default value.
    /// </summary>
    public enum CurrencyTypes
    {
        [Code("BRL")]
        BRL,
        // Members the site uses that this version lacked (appended).
        USD
    }
}
