using Melsano.Pki.Pkcs11.Exceptions;
using System;
using System.Linq;
using System.Security.Cryptography;

namespace Melsano.Pki.Pkcs11
{
    /// <summary>
    /// Class that defers the retrieval of a PKCS#11 private key in a token
    /// until signing time, when the token is already open and logged in.
    /// </summary>
    internal class Pkcs11PrivateKeyPromise : IPrivateKey
    {
        /// <summary>
        /// The token from which to obtain the key.
        /// </summary>
        private Pkcs11Token token;

        /// <summary>
        /// The certificate to which the private key corresponds.
        /// </summary>
        private PKCertificate certificate;

        /// <summary>
        /// Creates a Pkcs11PrivateKeyPromise.
        /// </summary>
        /// <param name="token">The token containing the key.</param>
        /// <param name="certificate">The certificate to which the key corresponds</param>
        public Pkcs11PrivateKeyPromise(Pkcs11Token token, PKCertificate certificate)
        {
            // Only the token and certificate are kept; the key is looked up on the token each time
            // it is used.
            this.token = token;
            this.certificate = certificate;
        }

        /// <summary>
        /// Gets the signature csp that will be used to sign a given digest using this key and algorithm.
        /// </summary>
        /// <param name="digestAlgorithm">The digest algorithm that will be used to sign.</param>
        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
        {
            // Looks the key up again on every call, so a key on a token that is now open and
            // logged in is found.
            return getCertificateWithKey().GetSignatureCsp(digestAlgorithm);
        }

        public IEncryptionCsp GetEncryptionCsp()
        {
            // Makes the same fresh lookup as signing, here for encryption and decryption.
            return getCertificateWithKey().GetEncryptionCsp();
        }

        /// <summary>
        /// Gets the target PKCertificateWithKey
        /// </summary>
        /// <exception cref="Pkcs11KeyNotFoundException"></exception>
        private PKCertificateWithKey getCertificateWithKey()
        {
            // Passes true to GetCertificatesWithKey and picks the first pair whose certificate
            // equals the one given; when several match, later ones are ignored.
            var pair = token.GetCertificatesWithKey(true).FirstOrDefault(c => c.Certificate.Equals(certificate));
            // No matching pair means the token does not hold the key, for example because another
            // token was inserted.
            if (pair == null)
            {
                throw new Pkcs11KeyNotFoundException("Token private key not found for certificate " + certificate.SubjectDisplayName);
            }
            return pair;
        }
    }
}
