using Melsano.DataAnnotations;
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
        CryptoDevice = 4,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        A1End = 5,
        A3 = 6,
        A3BitDoc = 7,
        A3End = 8,
    }
}
