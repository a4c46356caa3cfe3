using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Numbering starts at 1, so zero is not a defined reason.
    /// </summary>
    public enum KeyDeletionReasons
    {
        [Code("MAN")]
        Manual = 1,
        [Code("EXP")]
        CertificateExpired = 2,
        [Code("NIS")]
        CertificateNotIssued = 3
    }
}
