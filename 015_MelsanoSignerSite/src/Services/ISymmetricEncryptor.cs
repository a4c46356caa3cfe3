using System.IO;

namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// Service which implements symmetric encryption with a 256-bit key using the Encrypt-then-MAC scheme with 
    /// AES/CBC and HMAC/SHA256. Does not support chunking, meaning it is meant to be used on small data.
    /// </summary>
    public interface ISymmetricEncryptor
    {
        /// <summary>
        /// Symmetric encryption of data using the Encrypt-then-MAC scheme with a 256-bit symmetric key.
        /// </summary>
        /// <param name="key">The key used to encrypt and authenticate the data.</param>
        /// <param name="inStream">Input stream with the plaintext to encrypt.</param>
        /// <param name="outStream">
        /// <para>Output stream to write the ciphertext.</para>
        /// </param>
        void Encrypt(Stream inStream, byte[] key, Stream outStream);

        /// <summary>
        /// Symmetric decryption of data using the Encrypt-then-MAC scheme with a 256-bit symmetric key.
        /// </summary>
        /// <param name="key">The key used to encrypt and authenticate the data.</param>
        /// <param name="inStream">Input stream with the ciphertext to decrypt.</param>
        /// <param name="outStream">
        /// Output stream to write the decrypted data.
        /// </param>
        /// <exception cref="System.Security.Cryptography.CryptographicException">Thrown when the ciphertext is not authentic.</exception>
        void Decrypt(Stream inStream, byte[] key, Stream outStream);
    }
}
