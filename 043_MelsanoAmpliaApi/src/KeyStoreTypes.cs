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
        AmazonKMS = AmazonKms,
        Azure = AzureKeyVault,
        GOOGLE_KMS = GoogleKms,
        GoogleKMS = GoogleKms,
        P11 = Pkcs11,
        WindowsCapi = Capi,
        WindowsCng = Cng,
    }
}
