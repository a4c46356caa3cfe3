using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes.Dto;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// What a certificate signature batch job signs (written from BatchSignatureJob, which reads it): the documents
/// with their flow actions, the signer's certificate, time zone and consent for the start step; the signatures
/// sent back for each document's to-sign hash, the evidences and the notification choice for the completion step;
/// the CSC provider and credential of a batch a CSC provider signs.
/// </summary>
public class SignatureBatchArguments : IDocumentBatchArguments
{
    public List<DocumentFlowActionModel> Documents { get; set; }

    public byte[] Certificate { get; set; }

    public int? UserTimeZoneOffset { get; set; }

    public ClickwrapConsentModel Consent { get; set; }

    public bool IsPublic { get; set; }

    public List<SignatureBatchDocumentSignature> Signatures { get; set; } = [];

    public SignatureEvidencesModel Evidences { get; set; }

    public bool SendNotifications { get; set; }

    public int Offset { get; set; }

    /// <summary>
    /// The CSC provider and credential that sign a batch created through a CSC provider.
    /// </summary>
    public CscSignatureBatchArgumentsModel Csc { get; set; }

    public List<Guid> GetDocumentIds() => Documents?.ConvertAll(d => d.DocumentId) ?? new List<Guid>();

    public List<Guid> GetDocumentIdsToProcess(int countDocs)
    {
        var docsIds = GetDocumentIds();
        return docsIds.GetRange(Offset, Math.Min(countDocs, docsIds.Count - Offset));
    }

    public void OffsetDocuments(int offset)
    {
        Offset += offset;
    }
}

/// <summary>
/// A batch document's signature of the hash its start step prepared, with that step's token.
/// </summary>
public class SignatureBatchDocumentSignature
{
    public Guid DocumentId { get; set; }

    public byte[] Signature { get; set; }

    public string Token { get; set; }
}
