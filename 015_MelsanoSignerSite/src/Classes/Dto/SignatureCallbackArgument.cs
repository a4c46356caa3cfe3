using Melsano.Commons.TrustArbitrator.Pki;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// What a two-step signature carries from its start to its completion (stored under the signature
/// process token, BlobStorageFolders.SignatureProcessTokens): whose signature it is and where the
/// signer's transfer data is kept (BlobStorageFolders.TransferDatas).
/// </summary>
public class SignatureCallbackArgument
{
    public Guid? DocumentId { get; set; }
    public Guid? FlowActionId { get; set; }
    public int TermsOfUseVersionId { get; set; }
    public string TransferDataStorageId { get; set; }
    public bool IsFirstSignature { get; set; }
    public string FastSignatureDocumentKey { get; set; }
    public string SignedDocumentTimestamp { get; set; }
    public SignatureConsentModel Consent { get; set; }
    public JsonStandardPkis? Pki { get; set; }
}
