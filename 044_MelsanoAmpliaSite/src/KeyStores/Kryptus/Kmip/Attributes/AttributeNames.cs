/*
 * Holds the attribute names, as the spaced text KMIP uses, for naming key object attributes in
 * requests.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip.Attributes {
    public static class AttributeNames
    {
		public const string Name = "Name";
		public const string State = "State";
        public const string CryptographicUsageMask = "Cryptographic Usage Mask";
        public const string CryptographicLength = "Cryptographic Length";
		public const string CryptographicAlgorithm = "Cryptographic Algorithm";
	}
}
