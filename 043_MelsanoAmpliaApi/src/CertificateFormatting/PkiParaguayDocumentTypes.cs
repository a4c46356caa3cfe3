using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum PkiParaguayDocumentTypes
    {
        CedulaDeIdentidad = 1,
        Pasaporte = 2,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("CedulaDeIdentidad")] NationalId = CedulaDeIdentidad,
        [Code("Pasaporte")] Passport = Pasaporte,
    }
}
