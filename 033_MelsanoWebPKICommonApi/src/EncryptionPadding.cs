namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Define the scheme/algorithm used on encryption operations.
    /// </summary>
    public enum EncryptionPadding
    {
        /// <summary>
        /// RSAES-PKCS1-v1_5 Encryption Scheme.
        /// </summary>
        RSAEncryptionPkcs1,
        /// <summary>
        /// RSAES-OAEP Encryption Scheme with SHA-1.
        /// </summary>
        RSAEncryptionOaepSHA1,
        /// <summary>
        /// RSAES-OAEP Encryption Scheme with SHA-256.
        /// </summary>
        RSAEncryptionOaepSHA256,
        /// <summary>
        /// RSAES-OAEP Encryption Scheme with SHA-384.
        /// </summary>
        RSAEncryptionOaepSHA384,
        /// <summary>
        /// RSAES-OAEP Encryption Scheme with SHA-512.
        /// </summary>
        RSAEncryptionOaepSHA512
    }
}
