using System.Collections.Generic;

namespace Melsano.Amplia.Api.Admin
{
    /// <summary>
    /// Key store information
    /// </summary>
    public class KeyStoreModel
    {
        /// <summary>
        /// Key store name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// <see langword="true" /> if this is the default key store
        /// </summary>
        public bool IsDefault { get; set; }

        /// <summary>
        /// Key store type
        /// </summary>
        public KeyStoreTypes Type { get; set; }

        /// <summary>
        /// <see langword="true" /> if the key store supports AES keys
        /// </summary>
        public bool SupportsAes { get; set; }

        /// <summary>
        /// Key sizes supported by the key store
        /// </summary>
        public List<int> SupportedKeySizes { get; set; }

        /// <summary>
        /// Curves supported by the key store
        /// </summary>
        public List<string> SupportedCurves { get; set; }
    }

    /// <summary>
    /// System status
    /// </summary>
    public class SystemStatus
    {
        /// <summary>
        /// Application discriminator
        /// </summary>
        public string AppDiscriminator { get; set; }
    }
}
