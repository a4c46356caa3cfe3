using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Session of prepare certificate issuing
/// </summary>
public class AgentPrepareCertificateIssuingSession : ApiSession
{
    /// <summary>
    /// Order number
    /// </summary>
    public string OrderNumber { get; set; }

    /// <summary>
    /// Deserializes a JSON string in <see cref="AgentPrepareCertificateIssuingSession"/>
    /// </summary>
    public static AgentPrepareCertificateIssuingSession Deserialize(string serialized)
    {
        // Returns null when the input is the JSON literal null; malformed JSON throws. ExpiresOn
        // from the base class is restored too.
        return JsonConvert.DeserializeObject<AgentPrepareCertificateIssuingSession>(serialized);
    }
}
