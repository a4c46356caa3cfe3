/*
 * Keeps a single nonce in memory for the nonce store interface; the constructor may supply it, or
 * Store sets it once.
 */
using af.O;
using Melsano.Pki;
using Melsano.Pki.Stores;
using System;

namespace Melsano.PkiExpress
{
    internal class MemoryNonceStore : INonceStore
    {

        public MemoryNonceStore(byte[] nonce = null)
        {
            this.Nonce = nonce;
        }

        public byte[] Nonce { get; set; }

        /// <summary>
        /// Compares the given nonce with the stored one and leaves the stored value in place, so
        /// checking the same nonce again returns true again.
        /// </summary>
        public bool CheckAndRemove(byte[] nonce)
        {
            return Optimized.ByteArraySequenceEqual(nonce, this.Nonce);
        }

        public void Store(byte[] nonce)
        {
            // A nonce given to the constructor counts as already stored, so a later Store throws.
            if (this.Nonce != null)
            {
                throw new InvalidOperationException("More than one nonce was stored");
            }
            this.Nonce = nonce;
        }

    }
}
