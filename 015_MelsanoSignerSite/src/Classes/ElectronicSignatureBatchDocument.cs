namespace Melsano.Signer.Site.Classes;

/// <summary>
/// One document of an electronic signature batch and the flow action the batch signs in it.
/// </summary>
public class ElectronicSignatureBatchDocument
{
    public Guid DocumentId { get; set; }

    public Guid FlowActionId { get; set; }

    /// <summary>
    /// The entry of the given document (its file), or null when the batch does not hold it.
    /// </summary>
    public static ElectronicSignatureBatchDocument FirstWithFileId(IEnumerable<ElectronicSignatureBatchDocument> documents, Guid documentId)
        => documents?.FirstOrDefault(d => d.DocumentId == documentId);
}
