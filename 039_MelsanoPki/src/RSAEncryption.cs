namespace Melsano.Pki
{
    /// <summary>
    /// The RSA encryption schemes: PKCS#1 v1.5 and OAEP with SHA-1.
    /// </summary>
    public class RSAEncryption : EncryptionParameters
    {
        public static readonly RSAEncryption Pkcs1 = new RSAEncryption("PKCS#1 v1.5");
        public static readonly RSAEncryption OaepSHA1 = new RSAEncryption("OAEP-SHA1");
        public static readonly RSAEncryption OaepSHA256 = new RSAEncryption("OAEP-SHA256");
        public static readonly RSAEncryption OaepSHA384 = new RSAEncryption("OAEP-SHA384");
        public static readonly RSAEncryption OaepSHA512 = new RSAEncryption("OAEP-SHA512");

        private RSAEncryption(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
