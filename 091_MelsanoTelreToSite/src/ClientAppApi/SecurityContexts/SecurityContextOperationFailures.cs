/*
 * Reasons a security-context operation can fail; numbering starts at 1, leaving 0 unassigned.
 */
namespace Melsano.TelreTo.Site.ClientAppApi.SecurityContexts
{
    public enum SecurityContextOperationFailures
    {
        NameTaken = 1,
        BadCertificate = 2,
        CertificateIsNotRoot = 3,
        TrustedRootAlreadyAdded = 4,
    }
}
