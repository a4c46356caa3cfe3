using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Base class for API sessions
/// </summary>
public abstract class ApiSession
{
    /// <summary>
    /// Session expiration
    /// </summary>
    public DateTimeOffset ExpiresOn { get; set; }

    /// <summary>
    /// Serializes a session to JSON string
    /// </summary>
    public string Serialize()
    {
        // Newtonsoft serializes the runtime type, so derived session properties such as
        // OrderNumber are included alongside ExpiresOn.
        return JsonConvert.SerializeObject(this);
    }
}
