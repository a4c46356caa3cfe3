/*
 * Decrypts one cipher value with whatever algorithm the model carries, passing the key parameters
 * and legacy PIN straight to the key store's DecryptAsync without checking the PIN.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine;

namespace Melsano.Amplia.Site.Services
{
    public class DecryptOperation : IKeyUsageOperation<byte[]>
    {

        /// <summary>
        /// Will use the algorithm provided in cipher
        /// </summary>
        private readonly CipherAlgorithmAndValueModel cipher;


        public DecryptOperation(CipherAlgorithmAndValueModel cipher)
        {
            this.cipher = cipher;
        }


        public string Name => "Decryption";
        public EventIds EventId => EventIds.KeyUsedForDecryption;
        public EventTypes EventType => EventTypes.KeyUsedForDecryption;
        public string EventDetails => $"Algorithm: {cipher.Algorithm}";


        public async Task<byte[]> PerformOperationAsync(IKeyStoreCsp csp, KeyStoreParameters keyParams, string legacyPin)
        {
            // Key store exceptions propagate unchanged, unlike the batch operation, which records
            // failures per item.
            return await csp.DecryptAsync(keyParams, cipher, legacyPin);
        }

    }
}
