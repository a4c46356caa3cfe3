using Melsano.Pki;

namespace Melsano.CrossPki
{
    /// <summary>
    /// A key pair made in the device key store: the private key stays there, found by KeyId.
    /// </summary>
    public class MobileKeyPair
    {
        public string KeyId { get; set; }
        public IPrivateKey PrivateKey { get; set; }
        public PublicKey PublicKey { get; set; }
    }
}
