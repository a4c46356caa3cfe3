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
        Kryptus = 10
    }
}
