namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum QualifiedCertificateTypes
    {
        ElectronicSignature = 1,
        ElectronicSeal = 2,
        WebsiteAuthentication = 3,
        // Names used by the clients of other versions; aliases share the value of the name they repeat.
        Personal = ElectronicSignature,
        Professional = ElectronicSeal,
        Company = WebsiteAuthentication,
        WebSiteAuthenticationEV = WebsiteAuthentication,
    }
}
