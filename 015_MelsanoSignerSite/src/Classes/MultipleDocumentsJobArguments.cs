using System.Text;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Arguments of a background job over several documents, stored as JSON in blob storage.
/// </summary>
public class MultipleDocumentsJobArguments : IDocumentBatchArguments
{
    public List<Guid> DocumentIds { get; set; }

    /// <summary>
    /// How many ids earlier rounds took; kept with the arguments, as the restoration batch does.
    /// </summary>
    public int Offset { get; set; }

    public List<Guid> GetDocumentIds() => DocumentIds ?? new List<Guid>();

    public bool HasPendingDocuments() => Offset < GetDocumentIds().Count;

    /// <summary>
    /// The next round: up to countDocs ids from the offset on.
    /// </summary>
    public List<Guid> GetDocumentIdsToProcess(int countDocs)
    {
        var docsIds = GetDocumentIds();
        return docsIds.GetRange(Offset, Math.Min(countDocs, docsIds.Count - Offset));
    }

    public void OffsetDocuments(int offset) => Offset += offset;

    public byte[] Serialize() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));

    /// <summary>
    /// Reads back arguments written by Serialize.
    /// </summary>
    public static MultipleDocumentsJobArguments Deserialize(byte[] content) => JsonConvert.DeserializeObject<MultipleDocumentsJobArguments>(Encoding.UTF8.GetString(content));
}
