using Melsano.Signer.Site.Classes.Dto;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// What an electronic signature batch job signs: the documents with their flow actions, the
/// signer's evidences and time zone, and whether notifications go out.
/// </summary>
public class ElectronicSignatureBatchArguments : IDocumentBatchArguments
{
    public List<ElectronicSignatureBatchDocument> Documents { get; set; }

    public int? UserTimeZoneOffset { get; set; }

    public SignatureEvidencesModel Evidences { get; set; }

    public bool SendNotifications { get; set; }

    public bool IsPublic { get; set; }

    public bool? Consent { get; set; }

    public int Offset { get; set; }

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
