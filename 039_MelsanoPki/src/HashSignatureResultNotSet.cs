/*
 * Exception that carries the hash that was to be signed, so a caller catching it can read the
 * pending hash through ToSignHash.
 */
using System;

namespace Melsano.Pki
{
    internal class HashSignatureResultNotSet : Exception
    {
        private byte[] toSignHash;

        public HashSignatureResultNotSet(byte[] toSignHash)
            : base(t.A(1625922607))
        {
            ToSignHash = toSignHash;
        }

        public byte[] ToSignHash
        {
            get { return toSignHash; }
            set { toSignHash = value; }
        }
    }
}
