using Melsano.Amplia.Api;

namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Parameters for keys stored in Native
    /// </summary>
    public class NativeKeyParameters : KeyStoreParameters
    {
        /// <summary>
        /// The type of key store
        /// </summary>
        public override KeyStoreTypes Type => KeyStoreTypes.Native;

        /// <summary>
        /// Native certificate thumb
        /// </summary>
        public string? CertThumb { get; set; }
    }
}
