using System;
using System.Threading.Tasks;

using Microsoft.Extensions.Logging;

using Melsano.Amplia.Api;
using System.Runtime.Versioning;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Configuration for a CNG key store.
    /// </summary>
    public class CngKeyStoreConfig : KeyStoreConfig
    {
        /// <summary>
        /// Fixed type tag, matched by the WindowsCng type on CngKeyParameters.
        /// </summary>
        public override KeyStoreTypes Type => KeyStoreTypes.WindowsCng;

        /// <summary>
        /// Provider to generate and use keys.
        /// </summary>
        public string? ProviderName { get; set; }

        /// <summary>
        /// If true, will use the machine store instead of the user store.
        /// </summary>
        public bool UseMachineStore { get; set; }

        /// <summary>
        /// If defined, the PIN for the key store.
        /// </summary>
        public string? Pin { get; set; }

        /// <summary>
        /// If true, the PIN of the key store is used even when a key has a PIN of its own.
        /// </summary>
        public bool OverrideKeyPins { get; set; }

        /// <summary>
        /// When true, new keys carry the store PIN in their parameters, so later opens can use it
        /// without the store setting.
        /// </summary>
        public bool RememberKeyPins { get; set; }

        public CngKeyStoreConfig(string name) : base(name) { }
    }

    public class CngKeyParameters : KeyStoreParameters
    {
        public override KeyStoreTypes Type => KeyStoreTypes.WindowsCng;

        public string? KeyName { get; set; }

        /// <summary>
        /// If defined, the PIN for the key.
        /// </summary>
        public string? Pin { get; set; }
    }

    [SupportedOSPlatform("windows")]
    public class CngKeyStore : BaseKeyStore<CngKeyStoreConfig>
    {
        /// <summary>
        /// Only a root connection is offered; the csp is built with no partition.
        /// </summary>
        public override Task<IKeyStoreCsp> ConnectRootAsync()
            => Task.FromResult<IKeyStoreCsp>(new CngKeyStoreCsp(Config));
    }
}
