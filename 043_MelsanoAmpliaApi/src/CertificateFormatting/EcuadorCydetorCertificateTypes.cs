namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum EcuadorCydetorCertificateTypes
    {
        Personal = 1,
        Company = 2
    }
}
