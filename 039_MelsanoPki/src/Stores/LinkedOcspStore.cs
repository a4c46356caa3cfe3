/*
 * Asks each linked IOcspStore in turn for a response about a certificate at a clock time. It
 * returns the first non-null response, or null when no store answers. Unlike the CRL variant, the
 * result is not re-checked here, so each store decides what qualifies.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// Represents a OCSP store that groups multiple OCSP stores.
    /// </summary>
    class LinkedOcspStore : IOcspStore
    {
        private IList<IOcspStore> _stores;


        public LinkedOcspStore()
        {
            _stores = new List<IOcspStore>();
        }


        public LinkedOcspStore(params IOcspStore[] stores)
            : this()
        {
            AddRange(stores);
        }


        public LinkedOcspStore(IEnumerable<IOcspStore> stores)
            : this()
        {
            AddRange(stores);
        }


        /// <summary>
        /// Null stores are dropped here, so the lookup loop never has to test for them.
        /// </summary>
        public void Add(IOcspStore store)
        {
            if (store == null) return;
            lock(_stores)
            {
                _stores.Add(store);
            }
        }


        public void AddRange(IEnumerable<IOcspStore> stores)
        {
            lock(stores)
            {
                foreach (var store in stores)
                {
                    if (store == null) continue;
                    _stores.Add(store);
                }
            }
        }


        public Ocsp Get(Certificate certificate, DateTimeOffset clockTime)
        {
            foreach (var store in _stores)
            {
                try
                {
                    var ocsp = store.Get(certificate, clockTime);
                    if (ocsp != null)
                    {
                        return ocsp;
                    }
                }
                catch (Exception e)
                {
                    Logger.Warning(e, "Error retrieving OCSP");
                    continue;
                }
            }
            return null;
        }
    }
}
