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
        CertificateNotIssued = 3,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("CPO")] CannotPerformOperationsAnymore = 4,
        [Code("REN")] CertificateRenewal = 5,
        [Code("ISE")] IssueSessionExpiration = 6,
        [Code("EXP")] Expired = CertificateExpired,
    }
}
