using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Holds an agent revocation session information
/// </summary>
public class AgentRevocationSession : ApiSession
{
    /// <summary>
    /// Required order number
    /// </summary>
    public string OrderNumber { get; set; }

    /// <summary>
    /// Enum that lists the reasons of revocation
    /// </summary>
    public OrderRevocationReasons Reason { get; set; }

    /// <summary>
    /// Description of the revocation
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Reason of the revocation
    /// </summary>
    public string ReasonDesc { get; set; }

    /// <summary>
    /// List of files
    /// </summary>
    public List<UploadModel> Files { get; set; }

    /// <summary>
    /// Required to transfer anexed files
    /// </summary>
    public Guid TransferDataId { get; set; }

    /// <summary>
    /// Deserializes a JSON string in <see cref="AgentRevocationSession"/>
    /// </summary>
    public static AgentRevocationSession Deserialize(string serialized)
    {
        // Reverses ApiSession.Serialize. Returns null for the JSON literal null and throws on
        // malformed JSON. Missing properties keep their defaults, so an absent Reason becomes the
        // enum's zero value and Files stays null.
        return JsonConvert.DeserializeObject<AgentRevocationSession>(serialized);
    }
}
