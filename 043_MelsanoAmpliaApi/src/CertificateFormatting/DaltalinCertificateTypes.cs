namespace Melsano.Amplia.Api.CertificateFormatting
{
    /// <summary>
    /// Numbering starts at 1, so zero is undefined.
    /// </summary>
    public enum DaltalinCertificateTypes
    {
        Notary = 1,
        Mobile = 2,
        NotarySubstitute = 3,
        CryptoDevice = 4
    }
}
