/*
 * Names a key store cluster and lists its nodes as KeyStoreClusterNodeModel entries.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Api.KeyStores
{
    public class KeyStoreClusterModel
    {
        public string Name { get; set; }
        public List<KeyStoreClusterNodeModel> Nodes { get; set; }
    }
}
