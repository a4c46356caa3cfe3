using System.IO;

namespace Melsano.Signer.Site.Services
{
    /// <summary>Utility methods for the <see cref="ISymmetricEncryptor"/> interface.</summary>
    public static class SymmetricEncryptorExtensions
    {
        /// <summary>
        /// Symmetric encryption/authentication of data using a secret key k.
        /// </summary>
        /// <param name="encryptor">The encryptor to use.</param>
        /// <param name="plaintext">The plaintext to be encrypted.</param>
        /// <param name="key">The symmetric key.</param>
        /// <returns>The ciphertext.</returns>
        public static byte[] Encrypt(
            this ISymmetricEncryptor encryptor,
            byte[] plaintext,
            byte[] key)
        {
            // Wraps the stream API for byte arrays; the whole ciphertext is buffered in memory,
            // which fits the interface's small-data intent.
            using (var plaintextStream = new MemoryStream(plaintext))
            using (var cipherStream = new MemoryStream())
            {
                encryptor.Encrypt(plaintextStream, key, cipherStream);
                return cipherStream.ToArray();
            }
        }

        /// <summary>
        /// Symmetric decryption/authentication of ciphertext.
        /// </summary>
        /// <param name="encryptor">The encryptor to use</param>
        /// <param name="ciphertext">The ciphertext to be decrypted.</param>
        /// <param name="key">The symmetric key.</param>
        /// <returns>The plaintext.</returns>
        /// <exception cref="System.Security.Cryptography.CryptographicException">Thrown when the ciphertext is not authentic.</exception>
        public static byte[] Decrypt(
            this ISymmetricEncryptor encryptor,
            byte[] ciphertext,
            byte[] key)
        {
            // The whole plaintext is buffered before being returned; an authentication failure
            // throws before any array is returned.
            using (var cipherStream = new MemoryStream(ciphertext))
            using (var plaintextStream = new MemoryStream())
            {
                encryptor.Decrypt(cipherStream, key, plaintextStream);
                return plaintextStream.ToArray();
            }
        }
    }
}
