/*
 * Holds an endpoint URL, API key and flags; KeyStore is "Database" unless configuration sets
 * another value.
 */
using Melsano.Amplia.Api;

namespace Melsano.Signer.Site.Configuration;

public class AmpliaConfig
{
    public string EndpointUrl { get; set; }
    public string ApiKey { get; set; }
    public bool EnableAttributeCertificate { get; set; }
    public string KeyStore { get; set; } = "Database";
}
