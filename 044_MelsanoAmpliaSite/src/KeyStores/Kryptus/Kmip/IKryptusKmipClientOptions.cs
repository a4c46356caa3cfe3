/*
 * Supplies the host and port that a KMIP client connects to.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

public interface IKryptusKmipClientOptions
{
    string Host { get; }
    int Port { get; }
}
