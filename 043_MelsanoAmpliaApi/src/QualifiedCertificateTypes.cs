namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum QualifiedCertificateTypes
    {
        ElectronicSignature = 1,
        ElectronicSeal = 2,
        WebsiteAuthentication = 3
    }
}
