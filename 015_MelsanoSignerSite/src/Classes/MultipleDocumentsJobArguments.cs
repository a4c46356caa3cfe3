using System.Text;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Arguments of a background job over several documents, stored as JSON in blob storage.
/// </summary>
public class MultipleDocumentsJobArguments
{
    public List<Guid> DocumentIds { get; set; }

    public byte[] Serialize() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));

    /// <summary>
    /// Reads back arguments written by Serialize.
    /// </summary>
    public static MultipleDocumentsJobArguments Deserialize(byte[] content) => JsonConvert.DeserializeObject<MultipleDocumentsJobArguments>(Encoding.UTF8.GetString(content));
}
