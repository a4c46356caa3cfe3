using Melsano.Pki;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// A signature completed on a document: the signed file and what the signer's flow action records
/// of it (hash, field name, electronic signature type) and the signing certificate.
/// </summary>
public class CompletedDocumentSignatureDto
{
    public Stream SignedFile { get; set; }

    public string SignatureHash { get; set; }

    public string SignatureFieldName { get; set; }

    public ElectronicSignatureTypes? ElectronicSignatureType { get; set; }

    public PKCertificate Certificate { get; set; }

    /// <summary>
    /// The marks the signing stamped or updated, for the caller to persist.
    /// </summary>
    public List<DocumentMarkDto> ChangedMarks { get; set; }

    public CompletedDocumentSignatureDto() { }

    /// <summary>
    /// A file signed by the server, as the document's signature.
    /// </summary>
    public CompletedDocumentSignatureDto(CompletedFileSignatureDto signature)
    {
        SignedFile = signature.SignedFile;
        SignatureHash = signature.SignatureHash;
        SignatureFieldName = signature.SignatureFieldName;
        ElectronicSignatureType = signature.ElectronicSignatureType;
        Certificate = signature.Certificate;
    }
}
