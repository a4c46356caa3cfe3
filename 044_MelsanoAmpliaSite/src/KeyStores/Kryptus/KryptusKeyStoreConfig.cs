/*
 * Holds the settings for connecting to a Kryptus key store and the three unique identifiers under
 * which a key pair or symmetric key is kept there. Through IKryptusKmipClientOptions, the same
 * config object also serves as the KMIP client's options.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

namespace Melsano.Amplia.Site.KeyStores.Kryptus
{
    public class KryptusKeyStoreConfig : KeyStoreConfig, IKryptusKmipClientOptions
    {
        public override KeyStoreTypes Type => KeyStoreTypes.Kryptus;

        public string? VcoUsername { get; set; }

        public string? VcoPassword { get; set; }

        public string? RootUsername { get; set; }

        public string? RootPassword { get; set; }

        /// <summary>
        /// Host starts as null despite its non-nullable type, so it has to be assigned before a
        /// client reads it.
        /// </summary>
        public string Host { get; set; } = null!;

        public int Port { get; set; }


        public KryptusKeyStoreConfig(string name) : base(name)
        {

        }
    }

    public class KryptusKeyParameters : KeyStoreParameters
    {
        public override KeyStoreTypes Type => KeyStoreTypes.Kryptus;

		public string PublicKeyUniqueIdentifier { get; set; } = null!;

        public string PrivateKeyUniqueIdentifier { get; set; } = null!;

        public string SymmetricKeyUniqueIdentifier { get; set; } = null!;
	}
}
