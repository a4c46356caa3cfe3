using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum EcuadorCydetorCertificateTypes
    {
        Personal = 1,
        Company = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("Personal")] Person = Personal,
    }
}
