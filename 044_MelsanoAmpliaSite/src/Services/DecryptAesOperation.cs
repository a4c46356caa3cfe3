/*
 * Wraps an AES decryption of a fixed ciphertext and IV as a key-usage operation. The constructor
 * captures both buffers, the event members label it AES CBC with PKCS#7, and PerformOperationAsync
 * hands the buffers with the key parameters to the connected key store.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine;

namespace Melsano.Amplia.Site.Services
{

    public class DecryptAesOperation : IKeyUsageOperation<byte[]>
    {

        readonly byte[] ciphertext;
        readonly byte[] iv;


        public DecryptAesOperation(byte[] ciphertext, byte[] iv)
        {
            this.ciphertext = ciphertext;
            this.iv = iv;
        }


        public string Name => "AES decryption";
        public EventIds EventId => EventIds.KeyUsedForDecryption;
        public EventTypes EventType => EventTypes.KeyUsedForDecryption;
        public string EventDetails => "Algorithm: AES CBC PKCS#7";


        public async Task<byte[]> PerformOperationAsync(IKeyStoreCsp csp, KeyStoreParameters keyParams, string legacyPin)
        {
            //PIN value not supported on AES operation
            if (!string.IsNullOrEmpty(legacyPin))
            {
                // Any non-empty legacy PIN is rejected before the key store is touched, while null
                // and empty both pass.
                throw new NotSupportedException();
            }

            //decryption occurs on the key store
            return await csp.DecryptAesAsync(keyParams, ciphertext, iv);
        }

    }

}
