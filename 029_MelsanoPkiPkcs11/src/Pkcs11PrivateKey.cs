namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Class representing a private key within a PKCS#11 token.
    /// </summary>
    public class Pkcs11PrivateKey : IPrivateKey
    {

        /// <summary>
        /// The private key in the library module.
        /// </summary>
        private TokenPrivateKey tokenPrivateKey;

        /// <summary>
        /// The token containing the key.
        /// </summary>
        private Pkcs11Token token;

        /// <summary>
        /// May be null; the CSPs then build the public key from RSA token parameters, or reject
        /// other key types.
        /// </summary>
        private PublicKey publicKey;

        /// <summary>
        /// The public key is optional; when given, it is used for encryption and verification in
        /// software.
        /// </summary>
        public static Pkcs11PrivateKey GetInstance(Pkcs11Token token, TokenPrivateKey tokenPrivateKey, PublicKey publicKey = null)
        {
            return new Pkcs11PrivateKey(token, tokenPrivateKey, publicKey);
        }

        /// <summary>
        /// Creates a PKCS#11 private key.
        /// </summary>
        /// <param name="token">The token that contains this object.</param>
        /// <param name="tokenPrivateKey">The private key object passed by Pkcs11Interop.</param>
        internal Pkcs11PrivateKey(Pkcs11Token token, TokenPrivateKey tokenPrivateKey, PublicKey publicKey = null)
        {
            // Nothing is checked here; the key must belong to the token given.
            this.tokenPrivateKey = tokenPrivateKey;
            this.token = token;
            this.publicKey = publicKey;
        }

        public IEncryptionCsp GetEncryptionCsp()
        {
            // A new CSP is built on each call, so the cached CanDecrypt answer lives only as long
            // as that CSP.
            return new Pkcs11EncryptionCsp(token, tokenPrivateKey, publicKey);
        }

        /// <summary>
        /// Gets a signature CSP that uses this instance as the key.
        /// </summary>
        /// <param name="digestAlgorithm">The digest algorithm to use on the signature.</param>
        /// <returns>An <see cref="ISignatureCsp"/> implementation using PKCS#11.</returns>
        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
        {
            // A new CSP is built on each call, bound to the given digest algorithm.
            return new Pkcs11SignatureCsp(token, tokenPrivateKey, digestAlgorithm, publicKey);
        }

    }
}
