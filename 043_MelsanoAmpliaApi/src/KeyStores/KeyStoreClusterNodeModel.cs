using System;

namespace Melsano.Amplia.Api.KeyStores
{
    /// <summary>
    /// Health of a single key store node.
    /// </summary>
    public class KeyStoreClusterNodeModel
    {
        /// <summary>
        /// Node name and its current health.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// True when the node is up.
        /// </summary>
        public bool IsHealthy { get; set; }

        /// <summary>
        /// The amount of time since the node last changed its status (from On to Off and viceversa).
        /// </summary>
        public TimeSpan CurrentStatusDuration { get; set; }
    }
}
