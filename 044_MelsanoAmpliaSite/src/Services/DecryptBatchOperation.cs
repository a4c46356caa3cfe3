using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;

namespace Melsano.Amplia.Site.Services
{
    /// <summary>
    /// Decrypts a list of ciphers with one key. The result has the same length and order as the
    /// input, and a null marks each item that failed.
    /// </summary>
    public class DecryptBatchOperation : IKeyUsageOperation<List<byte[]>>
    {

        private readonly List<CipherAlgorithmAndValueModel> ciphers;
        private readonly ILogger logger;


        public DecryptBatchOperation(
            List<CipherAlgorithmAndValueModel> ciphers, ILogger logger)
        {
            this.ciphers = ciphers;
            this.logger = logger;
        }


        public string Name => "Batch decryption";
        public EventIds EventId => EventIds.KeyUsedForBatchDecryption;
        public EventTypes EventType => EventTypes.KeyUsedForBatchDecryption;
        public string EventDetails => $"Items: {ciphers.Count}";


        public async Task<List<byte[]>> PerformOperationAsync(IKeyStoreCsp csp, KeyStoreParameters keyParams, string legacyPin)
        {
            //each item on the batch could had a different algorithm, different set of exceptions, etc. 
            //so we must try every item on the batch and store whether it was successfull or not.

            var plaintexts = new List<byte[]>();
            // Only CryptographicException is caught per item. Any other exception escapes at once
            // and fails the whole batch.
            var exceptions = new List<CryptographicException>();

            foreach (var cipher in ciphers)
            {
                try
                {
                    var pt = await csp.DecryptAsync(keyParams, cipher, legacyPin);
                    plaintexts.Add(pt);
                }
                catch (CryptographicException ex)
                {
                    exceptions.Add(ex);
                    // The null keeps every plaintext at the same index as its cipher, so callers
                    // can match results to inputs.
                    plaintexts.Add(null);
                }
            }

            if (exceptions.Any())
            {
                // One failure is rethrown as it is, while several are wrapped together. For
                // example, 3 failures out of 5 items are logged as one wrapped exception holding 3
                // inner ones.
                CryptographicException ex = exceptions.Count == 1
                    ? exceptions.First()
                    : new CryptographicException(
                        "Could not decrypt any of the given ciphers", new AggregateException(exceptions));

                //Decryption could fail for many reasons. Here we only consider the case where the client 
                //call succeeded on the integrity requirement but some items may not be processed. Even with the same
                //client call, different items used in the batch may have different exceptions
                //
                //other scenarios may arise in which the client will not be able to detect whether it called correctly,
                //such as:
                //- the client did not choose the correct algorithm given to the token
                //- the "ciphers" contained some other unexpected kind of invalid item (for example, a random string)

                if (plaintexts.Any(pt => pt != null)) //at least one item could be decrypted
                {
                    logger.LogWarning(EventIds.InvalidCiphersOnBatch, ex,
                        "Of the {BatchSize} ciphers on the batch, {BadCipherCount} were invalid",
                        ciphers.Count, exceptions.Count);
                }
                else
                {
                    // This is reached only when every item failed, which includes an empty batch
                    // only if exceptions exist. An empty batch returns an empty list.
                    throw ex; //client did not call correctly so we must throw
                }
            }

            return plaintexts;
        }

    }
}
