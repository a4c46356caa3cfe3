namespace Melsano.Pki.Stores
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// An IReferencedCrlStore backed by an ISimpleStore
    /// </summary>
    public class ReferencedCrlStoreFromSimpleStore : IReferencedCrlStore
    {
        private ISimpleStore simpleStore;
        private Dictionary<string, Crl> decodedCache;


        /// <summary>
        /// Initializes a new instance of the <see cref="Melsano.Pki.Stores.ReferencedCrlStoreFromSimpleStore"/> class.
        /// </summary>
        /// <param name="simpleStore">The simple store containing the CRLs</param>
        public ReferencedCrlStoreFromSimpleStore(ISimpleStore simpleStore)
        {
            // The wrapper turns off the key-equals-hash check because this store also keeps
            // hash-to-hash pointer entries. Missing keys give null, and store failures throw.
            this.simpleStore = new SimpleStoreWrapper(simpleStore, true, false, true);
            this.decodedCache = new Dictionary<string, Crl>();
        }

        /// <summary>
        /// Gets a CRL, by its hash value.
        /// </summary>
        /// <param name="hashAlgorithm">The digest algorithm with which the CRL's hash is represented in the reference collection.</param>
        /// <param name="crlHash">The hash value of the CRL to retrieve.</param>
        /// <returns>The CRL</returns>
        public Crl GetCrl(DigestAlgorithm hashAlgorithm, byte[] crlHash)
        {
            byte[] sha256;
            if (hashAlgorithm == DigestAlgorithm.SHA256)
            {
                sha256 = crlHash;
            }
            else
            {
                // A hash in any other algorithm is first looked up by its SHA-256. That entry
                // holds the CRL's SHA-256, which is the actual key.
                var hash = DigestAlgorithm.SHA256.ComputeHash(crlHash);
                sha256 = simpleStore.Get(hash);
            }

            // A missing pointer leaves sha256 null here, before the hex encoding and the main
            // lookup.
            var hexHash = PkiUtil.EncodeToHexString(sha256, string.Empty, false);

            Crl crl;
            if (decodedCache.TryGetValue(hexHash, out crl))
            {
                return crl;
            }

            var crlBytes = simpleStore.Get(sha256);
            if (crlBytes == null)
            {
                // The message shows the hash as the caller gave it, not the SHA-256 used as the
                // key.
                throw new Exception($"CRL could not be found by hash {hashAlgorithm.Name}:{InternalUtil.ToHexString(crlHash)}");
            }

            crl = Crl.Decode(crlBytes);
            // Decoded CRLs are cached by their SHA-256 hex for the life of this instance and never
            // evicted. Concurrent calls can collide on Add.
            decodedCache.Add(hexHash, crl);
            return crl;
        }

        /// <summary>
        /// Puts a CRL into this store.
        /// </summary>
        /// <param name="hashAlgorithm">The digest algorithm with which the CRL's hash will be represented in the reference collection.</param>
        /// <param name="crl">The CRL.</param>
        public void PutCrl(DigestAlgorithm hashAlgorithm, byte[] crl)
        {
            var sha256Hash = DigestAlgorithm.SHA256.ComputeHash(crl);

            // makes sure the CRL is there; the digest value, as calculatd here, is universal and safe, so there's no need to check if the passed CRL is "the same" at calculated hash values
            var fromStore = simpleStore.Get(sha256Hash);
            // Writes are skipped when the CRL is already stored, so putting the same CRL twice is
            // harmless.
            if (fromStore == null)
            {
                simpleStore.Put(sha256Hash, crl);
            }

            if (hashAlgorithm != DigestAlgorithm.SHA256)
            {
                var hash = hashAlgorithm.ComputeHash(crl);
                var sha256OfHash = DigestAlgorithm.SHA256.ComputeHash(hash);
                // When the CRL is new, the pointer is written without checking. When the CRL
                // already existed, it is written only if it is missing.
                if (fromStore == null || simpleStore.Get(sha256OfHash) == null)
                {
                    simpleStore.Put(sha256OfHash, sha256Hash);
                }
            }
        }
    }
}
