/*
 * Carries the encryption key that the key-based setups store for XmlEncryptor.
 */
#pragma warning disable 1591    // hide warning about Xml comments


namespace Melsano.Spa.Engine.DataProtection
{
    public class XmlEncryptorOptions
    {
        public string? EncryptionKey { get; set; }
    }
}
