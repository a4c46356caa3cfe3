using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Initial step of the certificate issuing process
/// </summary>
public class AgentStartCertificateIssuingSession : ApiSession
{
    /// <summary>
    /// Order number
    /// </summary>
    public string OrderNumber { get; set; }

    /// <summary>
    /// Deserializes a JSON string in <see cref="AgentStartCertificateIssuingSession"/>
    /// </summary>
    public static AgentStartCertificateIssuingSession Deserialize(string serialized)
    {
        // Returns null when the input is the JSON literal null; malformed JSON throws. ExpiresOn
        // from the base class is restored too.
        return JsonConvert.DeserializeObject<AgentStartCertificateIssuingSession>(serialized);
    }
}
