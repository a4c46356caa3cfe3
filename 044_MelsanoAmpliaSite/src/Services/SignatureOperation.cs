/*
 * Signs a precomputed hash on the key store. The constructor captures the hash and its digest
 * algorithm, and PerformOperationAsync passes them with the key parameters and legacy PIN to
 * SignHashAsync. The event details record the algorithm name and the hash in hex.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Pki;
using Melsano.Spa.Engine;

namespace Melsano.Amplia.Site.Services
{
    public class SignatureOperation : IKeyUsageOperation<byte[]>
    {

        private readonly byte[] hash;
        private readonly DigestAlgorithm digestAlgorithm;


        public SignatureOperation(byte[] hash, DigestAlgorithm digestAlgorithm)
        {
            this.hash = hash;
            this.digestAlgorithm = digestAlgorithm;
        }


        public string Name => "Signature";
        public EventIds EventId => EventIds.KeyUsedForSignature;
        public EventTypes EventType => EventTypes.KeyUsedForSignature;
        public string EventDetails => $"Hash: {digestAlgorithm.Name} {EngineUtil.ConvertToHexString(hash)}";


        public async Task<byte[]> PerformOperationAsync(IKeyStoreCsp csp, KeyStoreParameters keyParams, string legacyPin)
        {
            // The hash is signed as given, and no hashing happens here.
            return await csp.SignHashAsync(
                keyParams, hash, digestAlgorithm.HashAlgorithmName, legacyPin);
        }

    }
}
