using System.Security.Cryptography;
using System.Runtime.Versioning;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Configuration for a CAPI key store.
    /// </summary>
    public class CapiKeyStoreConfig : KeyStoreConfig
    {
        /// <summary>
        /// Fixed type tag, matched by the WindowsCapi type on CapiKeyParameters.
        /// </summary>
        public override KeyStoreTypes Type => KeyStoreTypes.WindowsCapi;

        /// <summary>
        /// Provider to generate and use keys.
        /// </summary>
        public string? ProviderName { get; set; }

        /// <summary>
        /// Provider type to generate and use keys.
        /// </summary>
        public CapiProviderTypes ProviderType { get; set; }

        /// <summary>
        /// If true, will use the machine store instead of the user store.
        /// </summary>
        public bool UseMachineStore { get; set; }

        /// <summary>
        /// If defined, the PIN for the key store.
        /// </summary>
        public string? Pin { get; set; }

        /// <summary>
        /// If false, the private keys will be flagged as non-exportable.
        /// </summary>
        public bool ExportableKeys { get; set; } = true;

        /// <summary>
        /// If true, the PIN of the key store is used even when a key has a PIN of its own.
        /// </summary>
        public bool OverrideKeyPins { get; set; }

        /// <summary>
        /// When true, new keys store the store PIN in their own parameters, so they keep working if
        /// the store PIN is later changed or removed.
        /// </summary>
        public bool RememberKeyPins { get; set; }

        public CapiKeyStoreConfig(string name) : base(name) { }
    }

    public class CapiKeyParameters : KeyStoreParameters
    {
        public override KeyStoreTypes Type => KeyStoreTypes.WindowsCapi;

        public string? KeyContainerName { get; set; }

        /// <summary>
        /// Holds a KeyNumber enum value as an int; new keys always get the signature slot.
        /// </summary>
        public int KeyNumber { get; set; }

        /// <summary>
        /// If defined, the PIN for the key.
        /// </summary>
        public string? Pin { get; set; }
    }

    [SupportedOSPlatform("windows")]
    public class CapiKeyStore : BaseKeyStore<CapiKeyStoreConfig>
    {
        /// <summary>
        /// Only a root connection is offered; the csp is built with no partition.
        /// </summary>
        public override Task<IKeyStoreCsp> ConnectRootAsync()
            => Task.FromResult<IKeyStoreCsp>(new CapiKeyStoreCsp(Config));
    }
}
