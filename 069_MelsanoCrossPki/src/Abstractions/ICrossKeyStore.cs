/*
 * Contract for creating RSA key pairs and looking up private keys by id.
 */
using Melsano.Pki;

namespace Melsano.CrossPki.Abstractions
{
    public interface ICrossKeyStore
    {
        MobileKeyPair GenerateRsaKeyPair(int keySize);

        IPrivateKey GetPrivateKey(string keyId);
    }
}
