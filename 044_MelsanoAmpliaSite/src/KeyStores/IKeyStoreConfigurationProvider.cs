namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// Cluster names resolve through GetKeyStoreClusterNodeConfigurations. A null result there means
/// the name is not a configured cluster.
/// </summary>
public interface IKeyStoreConfigurationProvider
{
    /// <summary>
    /// Gets the names of all key stores configured or an empty array if there is none configured
    /// </summary>
    List<string> GetKeyStoreNames();
        
    /// <summary>
    /// Gets the key store configuration for the given specified name
    /// </summary>
    KeyStoreConfig? GetKeyStoreConfiguration(string name);

    /// <summary>
    /// Gets the list of the Cluster Nodes key store configurations for the given specified name
    /// </summary>
    /// <returns>The list of the Cluster Nodes key store configurations</returns>
    List<KeyStoreConfig>? GetKeyStoreClusterNodeConfigurations(string name);
}
