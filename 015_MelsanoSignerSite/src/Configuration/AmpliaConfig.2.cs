/*
 * Endpoint, key and key-store settings; KeyStore falls back to "Database" when unset.
 */
namespace Melsano.Signer.Site.Configuration;

public class AmpliaConfig
{
    public string EndpointUrl { get; set; }
    public string ApiKey { get; set; }
    public bool EnableAttributeCertificate { get; set; }
    public string KeyStore { get; set; } = "Database";
}
