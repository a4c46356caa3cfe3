namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum PkiParaguayDocumentTypes
    {
        CedulaDeIdentidad = 1,
        Pasaporte = 2,
    }
}
