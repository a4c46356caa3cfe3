namespace Melsano.Pki.Stores
{
    using Melsano.Pki;
    using System;

    /// <summary>
    /// The SimpleStoreWrapper class wraps a ISimpleStore and performs content verification when retrieving objects.
    /// </summary>
    internal class SimpleStoreWrapper : ISimpleStore
    {
        private ISimpleStore store;
        private bool allowGettingNull;
        private bool ignoreFailure;
        private bool isCrlStore;

        /// <summary>
        /// Initializes a new instance of the <see cref="Melsano.Pki.Stores.SimpleStoreWrapper"/> class.
        /// </summary>
        /// <param name="store">The underlying simple store to wrap.</param>
        /// <param name="allowGettingNull">if set to <c>true</c> <see cref="Get"/> will return null when the underlying store does not have the object being sought; if set to <c>false</c> it will throw and exception.</param>
        /// <param name="ignoreFailure">if set to <c>true</c> <see cref="Get"/> will return null in case of failure; if set to <c>false</c> it will throw and exception.</param>
        /// <param name="isCrlStore">if set to <c>true</c> it will index stored CRLs as well</param>
        public SimpleStoreWrapper(ISimpleStore store, bool allowGettingNull, bool ignoreFailure, bool isCrlStore = false)
        {
            // Ignoring failures while throwing on a missing object is rejected. With ignoreFailure
            // set, every problem must give null, which requires allowGettingNull.
            if (ignoreFailure && (!allowGettingNull))
            {
                throw new ArgumentException("Incompatible configuration");
            }
            this.store = store;
            this.allowGettingNull = allowGettingNull;
            this.ignoreFailure = ignoreFailure;
            this.isCrlStore = isCrlStore;
        }

        /// <summary>
        /// Gets the object given its key. Depending on the 'ignoreNull' option, returns null when no object is found instead of throwing an exception.
        /// </summary>
        /// <param name="key">An object identifier</param>
        /// <exception cref="Exception">Throws a exception if the object is not found, depending on the 'ignoreNull' option, or if the key does not match the retrieved object</exception>
        public byte[] Get(byte[] key)
        {
            byte[] obj;

            try
            {
                obj = store.Get(key);
            }
            catch (Exception ex)
            {
                Logger.Warning("Failed to retrieve object with HEX key {0}", InternalUtil.ToHexString(key));
                if (ignoreFailure)
                {
                    return null;
                }
                throw new Exception("Failed to retrieve object with HEX key " + InternalUtil.ToHexString(key), ex);
            }

            if (obj == null)
            {
                Logger.Warning("Could not find object (null) for HEX key {0}", InternalUtil.ToHexString(key));
                // A missing object is logged even when null is allowed.
                if (!allowGettingNull)
                {
                    throw new Exception($"Object not found for HEX key {InternalUtil.ToHexString(key)}");
                }
                return null;
            }

            // Outside CRL mode the key must be the SHA-256 of the stored bytes. This catches
            // content that does not match its key.
            if (!isCrlStore && !key.ByteArraySequenceEqual(DigestAlgorithm.SHA256.ComputeHash(obj)))
            {
                Logger.Warning("Found wrong object for HEX key {0}", InternalUtil.ToHexString(key));
                if (!ignoreFailure)
                {
                    throw new Exception($"Found wrong object for HEX key {InternalUtil.ToHexString(key)}");
                }
                return null;
            }

            return obj;
        }

        /// <summary>
        /// Puts the object into the store, also computing and putting the respective key.
        /// </summary>
        /// <param name="key">An object identifier</param>
        /// <param name="obj">An object value</param>
        public void Put(byte[] key, byte[] obj)
        {
            // Put applies the same rule as Get, so in non-CRL mode nothing can be stored under a
            // key that is not its own SHA-256.
            if (!isCrlStore && !key.ByteArraySequenceEqual(DigestAlgorithm.SHA256.ComputeHash(obj)))
            {
                throw new Exception("Invalid key for object");
            }

            try
            {
                store.Put(key, obj);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed store object with HEX key " + InternalUtil.ToHexString(key), ex);
            }
        }
    }
}
