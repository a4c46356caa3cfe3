/*
 * Queries the linked ICrlStore instances in the order they were added. It returns the first CRL
 * that a store yields and that also passes a date check applied here. A store that throws is
 * logged and skipped, so one failing store does not stop the search. When no store qualifies, the
 * result is null. ContainsOnline reports whether OnlineCrlStore.Instance is among the linked
 * stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// Represents a CRL store that groups multiple CRL stores.
    /// </summary>
    class LinkedCrlStore : ICrlStore
    {
        private IList<ICrlStore> _stores;


        public LinkedCrlStore()
        {
            _stores = new List<ICrlStore>();
        }


        public LinkedCrlStore(params ICrlStore[] stores)
            : this()
        {
            AddRange(stores);
        }


        public LinkedCrlStore(IEnumerable<ICrlStore> stores)
            : this()
        {
            AddRange(stores);
        }


        public void Add(ICrlStore store)
        {
            if (store == null) return;
            lock(_stores)
            {
                _stores.Add(store);
            }
        }


        public void AddRange(IEnumerable<ICrlStore> stores)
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


        public Crl GetExpiringAfter(Uri uri, Name authorityName, DateTimeOffset from, DateTimeOffset to, TimeSpan clockDrift)
        {
            // A result is accepted only if it was issued before from and its next update falls
            // after to. For example, with from 10:00 and to 12:00, a CRL with ThisUpdate 09:00 and
            // NextUpdate 13:00 is accepted, but one with NextUpdate 11:00 is rejected.
            return get(
                store => store.GetExpiringAfter(uri, authorityName, from, to, clockDrift),
                crl => crl.ThisUpdate < from && crl.NextUpdate > to);
        }


        public Crl GetIssuedAfter(Uri uri, Name authorityName, DateTimeOffset issuedAfter, DateTimeOffset thisUpdateOrAfter, TimeSpan clockDrift)
        {
            return get(
                store => store.GetIssuedAfter(uri, authorityName, issuedAfter, thisUpdateOrAfter, clockDrift),
                crl => crl.ThisUpdate < issuedAfter && crl.ThisUpdate > thisUpdateOrAfter);
        }


        private Crl get(Func<ICrlStore, Crl> searchDelegate, Predicate<Crl> predicate)
        {
            foreach (var store in _stores)
            {
                Crl crl;
                try
                {
                    crl = searchDelegate(store);
                }
                catch
                {
                    Logger.Warning("Error retrieving CRL from store");
                    crl = null;
                }
                // A null result and a result that fails the predicate both move the search on to
                // the next store rather than ending it.
                if (crl != null && predicate(crl))
                {
                    return crl;
                }
            }
            return null;
        }


        internal bool ContainsOnline
        {
            get { return _stores.Any(x => x == OnlineCrlStore.Instance); }
        }
    }
}
