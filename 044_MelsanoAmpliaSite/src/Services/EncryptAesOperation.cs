/*
 * Wraps an AES encryption of a fixed plaintext and IV as a key-usage operation. The constructor
 * captures both buffers, the event members label it AES CBC with PKCS#7, and PerformOperationAsync
 * hands the buffers with the key parameters to the connected key store.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine;

namespace Melsano.Amplia.Site.Services
{
    public class EncryptAesOperation : IKeyUsageOperation<byte[]>
    {

        readonly byte[] plaintext;
        readonly byte[] iv;


        public EncryptAesOperation(byte[] plaintext, byte[] iv)
        {
            this.plaintext = plaintext;
            this.iv = iv;
        }


        public string Name => "AES encryption";
        public EventIds EventId => EventIds.KeyUsedForEncryption;
        public EventTypes EventType => EventTypes.KeyUsedForEncryption;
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

            //encryption occurs on the key store
            return await csp.EncryptAesAsync(keyParams, plaintext, iv);
        }

    }
}
