using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Base key store configuration
    /// </summary>
    public abstract class KeyStoreConfig
    {
        /// <summary>
        /// Gets the type of the key store handled by this configuration
        /// </summary>
        public abstract KeyStoreTypes Type { get; }

        /// <summary>
        /// Name of the key store
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Node name in case of clusters
        /// </summary>
        public string? ClusterNode { get; set; }

        /// <summary>
        /// Indicates if this key store is a cluster
        /// </summary>
        public bool IsCluster { get; set; }

        /// <summary>
        /// Health check type in case of clusters
        /// </summary>
        public KeyStoreHealthCheckTypes? HealthCheckType { get; set; }

        /// <summary>
        /// Health check interval (in seconds) in case of clusters <see cref="HealthCheckInterval"/>
        /// </summary>
        public double HealthCheckIntervalSeconds
        {
            // Both properties share one backing value, so setting either one changes the other.
            // For example, 90 seconds reads back as 00:01:30.
            get => HealthCheckInterval.TotalSeconds;
            set => HealthCheckInterval = TimeSpan.FromSeconds(value);
        }

        /// <summary>
        /// Health check interval in case of clusters
        /// </summary>
        public TimeSpan HealthCheckInterval { get; set; } = TimeSpan.FromMinutes(1);

        /// <summary>
        /// Health check key parameters as JSON string in case of clusters
        /// </summary>
        public string? HealthCheckKeyParametersJson { get; set; }

        /// <summary>
        /// Password policy for the PIN (only applies to some key stores)
        /// </summary>
        public PasswordPolicyConfig? PinPolicy { get; set; }


        /// <summary>
        /// List of allowed key sizes when generating a new key.
        /// Only applies to some key stores. Null means no restriction.
        /// </summary>
        [Obsolete("Use EffectiveSupportedKeySizes instead")]
        public List<int>? SupportedKeySizes { get; set; }

        /// <summary>
        /// List of allowed curves when generating a new key.
        /// Only applies to some key stores. Null means no restriction.
        /// </summary>
        [Obsolete("Use EffectiveSupportedCurves instead")]
        public List<string>? SupportedCurves { get; set; }

        /// <summary>
        /// List of effective key sizes when generating a new key.
        /// Only applies to some key stores. 
        /// </summary>
        public List<int> EffectiveSupportedKeySizes => SupportedKeySizes?.Any() == true 
            ? SupportedKeySizes : DefaultSupportedKeySizes;

        /// <summary>
        /// List of allowed curves when generating a new key.
        /// Only applies to some key stores.
        /// </summary>
        public List<string> EffectiveSupportedCurves => SupportedCurves?.Any() == true
            ? SupportedCurves : DefaultSupportedCurves;


        /// <summary>
        /// List of default supported key sizes
        /// </summary>
        public virtual List<int> DefaultSupportedKeySizes { get; } = new List<int> { 1024, 2048, 4096 };

        /// <summary>
        /// List of default supported curves
        /// </summary>
        public virtual List<string> DefaultSupportedCurves { get; } = new List<string>();


        /// <summary>
        /// Creates a new instance of this configuration
        /// </summary>
        /// <param name="name">Name of the key store</param>
        public KeyStoreConfig(string name)
        {
            // Name can be set only here, and it is the dictionary key used for cluster lookups.
            this.Name = name;
        }
    }
}
