/*
 * Enabled defaults to false, while DiscoveryEnabled defaults to true independently of it.
 */
namespace Melsano.Signer.Site.Configuration;

public class TrustServicesConfig
{
    public bool Enabled { get; set; }
    public bool DiscoveryEnabled { get; set; } = true;
}
