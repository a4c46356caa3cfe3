using System.Runtime.Versioning;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Configuration for the Native key store type, with curve defaults taken from the runtime.
    /// </summary>
    public class NativeKeyStoreConfig : KeyStoreConfig
    {
        /// <summary>
        /// Default keystore type to use
        /// </summary>
        public override KeyStoreTypes Type => KeyStoreTypes.Native;

        /// <summary>
        /// To use Windows Machine keystore
        /// </summary>
        public bool UseMachineStore { get; set; }

        /// <summary>
        /// Allow exportable keys? (Default: true)
        /// </summary>
        public bool ExportableKeys { get; set; } = true;

        /// <summary>
        /// Default supported curves
        /// </summary>
        public override List<string> DefaultSupportedCurves => CryptoUtil.GetDotNetECCurves();

        /// <summary>
        /// New instance
        /// </summary>
        public NativeKeyStoreConfig(string name) : base(name)
        {
        }
    }
}
