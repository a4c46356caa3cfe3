using Melsano.Pki;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// A file the server signed with a certificate (SignatureService.SignFileWithCertificateAsync): the signed file, the
/// hash of the new signature's value, its field name (electronic signatures), its electronic signature type and the
/// signing certificate.
/// </summary>
public class CompletedFileSignatureDto
{
    public MemoryStream SignedFile { get; set; }

    public string SignatureHash { get; set; }

    public string SignatureFieldName { get; set; }

    public ElectronicSignatureTypes? ElectronicSignatureType { get; set; }

    public PKCertificate Certificate { get; set; }
}
