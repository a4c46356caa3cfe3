using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Values are explicit, so members can be reordered without changing stored numbers.
    /// </summary>
    public enum KeyStoreTypes
    {
        AzureKeyVault = 1,
        Capi = 2,
        Cng = 3,
        Pkcs11 = 4,
        Native = 5,
        Database = 6,
        Dinamo = 7,
        GoogleKms = 8,
        AmazonKms = 9,
        Kryptus = 10,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("AmazonKms")] AmazonKMS = AmazonKms,
        [Code("AzureKeyVault")] Azure = AzureKeyVault,
        [Code("GoogleKms")] GOOGLE_KMS = GoogleKms,
        [Code("GoogleKms")] GoogleKMS = GoogleKms,
        [Code("Pkcs11")] P11 = Pkcs11,
        [Code("Capi")] WindowsCapi = Capi,
        [Code("Cng")] WindowsCng = Cng,
    }
}
