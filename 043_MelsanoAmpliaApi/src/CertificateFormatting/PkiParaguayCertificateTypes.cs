namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum PkiParaguayCertificateTypes
    {
        Firma = 1,
        Sello = 2,
        Tributario = 3,
    }
}
