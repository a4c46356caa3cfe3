using System;

namespace Melsano.Pki.Dinamo
{
    /// <summary>
    /// Represents a <see cref="IPrivateKey"/> based on a key pair stored in a DINAMO HSM.
    /// </summary>
    public class DinamoPrivateKey : IPrivateKey
    {
        private readonly IDinamoClientConnector clientConnector;
        /// <summary>
        /// The name under which the private key is stored in the module; it is sent with every
        /// signing request.
        /// </summary>
        public string KeyId { get; }

        public DinamoPrivateKey(IDinamoClientConnector clientConnector, string keyId)
        {
            this.clientConnector = clientConnector;
            this.KeyId = keyId;
        }

        /// <summary>
        /// Gets an instance of <see cref="ISignatureCsp"/> that can be used to sign with this private key.
        /// </summary>
        /// <param name="digestAlgorithm">The digest algorithm.</param>
        /// <returns>An instance of <see cref="ISignatureCsp"/> that can be used to sign with this private key.</returns>
        public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm)
        {
            // A new signer is built on each call and shares this key's connector, so all signers
            // use the same client connection.
            return new DinamoHsmCsp(this.clientConnector, this.KeyId, digestAlgorithm);
        }

        public IEncryptionCsp GetEncryptionCsp()
        {
            throw new NotImplementedException();
        }
    }
}
