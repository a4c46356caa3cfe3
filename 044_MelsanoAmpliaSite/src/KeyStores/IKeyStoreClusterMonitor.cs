using Melsano.Amplia.Api.KeyStores;

namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// Tracks node health per key store cluster and hands out healthy nodes in rotation. Callers must
/// retry with the next node when an operation on a node fails.
/// </summary>
public interface IKeyStoreClusterMonitor
{
    /// <summary>
    /// Initializes the monitor, e.g. starts the monitor thread
    /// </summary>
    void Initialize();

    /// <summary>
    /// Gets a healthy node to be used for key store requests in a round-robin fashion; this is a first-choice acknowledgement: a key store function right after this call might fail,
    /// case in which you should call this method again to get the next node (if any left).
    /// Usually, you call this method right before getting a new csp from the engine (see <see cref="IKeyStoreProvider.GetKeyStore"/>)
    /// </summary>
    /// <param name="clusterName">the cluster name</param>
    /// <returns>the node's config or null if no healthy node is found</returns>
    KeyStoreConfig? GetNextNodeConfig(string clusterName);

    /// <summary>
    /// Gets a list of each cluster, with primary (first on list) node and secondary (second on list) node states.
    /// A node response time might be -1, either because it is offline/unreachable ot because it has not been contacted yet.
    /// </summary>
    /// <returns>a list of key store cluster models</returns>
    List<KeyStoreClusterModel> GetClusterStates();
}
