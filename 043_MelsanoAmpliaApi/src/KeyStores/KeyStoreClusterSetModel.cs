using System.Collections.Generic;

namespace Melsano.Amplia.Api.KeyStores
{
    /// <summary>
    /// The set of Key stores grouped in clusters, and which cluster the subscription is currently using as its active one.
    /// </summary>
    public class KeyStoreClusterSetModel
    {
        /// <summary>
        /// The cluster name that the subscription is currently using.
        /// </summary>
        public string CurrentLocation { get; set; }

        /// <summary>
        /// The list of available clusters, and the light status of each cluster node.
        /// </summary>
        public List<KeyStoreClusterModel> Clusters { get; set; }
    }
}
