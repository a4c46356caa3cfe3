namespace Melsano.Pki.Stores
{
    using System;
    using System.Net.Http;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading.Tasks;
    using Melsano.Pki.Lapp;
    using System.Collections.Generic;

    /// <summary>
    /// A implementation of ICrlStore the consumes CRLs from their own CRL endpoints
    /// </summary>
    internal class OnlineCrlStore: ICrlStore
    {

        /// <summary>
        /// Task which is performing preemtive download of a CRL
        /// </summary>
        private Dictionary<string, Task> preemtiveCrlDownloadTaskMap;

        /// <summary>
        /// Map of initial Preemptive CRL Download time (when a certificate was verified requiring the download)
        /// </summary>
        private Dictionary<string, DateTimeOffset> preemtiveCrlDownloadTimeMap;

        /// <summary>
        /// Creates a new instance 
        /// </summary>
        public OnlineCrlStore()
        {
            // Both maps are keyed by the URI string, so two Uri objects with the same text share
            // one preemptive download and one start time.
            preemtiveCrlDownloadTaskMap = new Dictionary<string, Task>();
            preemtiveCrlDownloadTimeMap = new Dictionary<string, DateTimeOffset>();
        }

        private static OnlineCrlStore instance;

        /// <summary>
        /// Gets an instance of this class
        /// </summary>
        public static OnlineCrlStore Instance
        {
            // Lazy creation with no lock, so two threads racing here may each build an instance.
            // Callers of Instance then hold different stores, each with its own preemptive maps.
            get { return instance ?? (instance = new OnlineCrlStore()); }
        }

        /// <summary>
        /// Creates an ICrlStore that attempts resolution with online first (if not null), then, then falls back to online download endpoint.
        /// </summary>
        /// <param name="store">The store to attempt resolution with online</param>
        /// <returns></returns>
        public static ICrlStore GetOnlineOrLinkedWithOnline(ICrlStore store)
        {
            // A LinkedCrlStore that already contains the online store is returned as is, so the
            // online store is not chained twice. Any other store is tried first, and Instance is
            // used after it.
            return store == null ? Instance : (
                (store is LinkedCrlStore && (store as LinkedCrlStore).ContainsOnline) ? store : new LinkedCrlStore(new ICrlStore[] {
                    store, Instance
                })
            );
        }

        /// <summary>
        /// Implements <see cref="ICrlStore.GetExpiringAfter"/>
        /// </summary>
        /// <returns>A <see cref="Crl"/></returns>
        public virtual Crl GetExpiringAfter(Uri uri, Name issuerName, DateTimeOffset useCrlIfThisUpdatedAfter, DateTimeOffset expiringAfter, TimeSpan maxCrlTimeout)
        {
            // A null result here means no acceptable CRL came from the endpoint or cache. The
            // request is then handed to the remote LAPP service with the same arguments.
            return getCrl(uri, issuerName, useCrlIfThisUpdatedAfter, crl => crl.NextUpdate > expiringAfter, maxCrlTimeout)
                ?? LappClient.Instance.GetExpiringAfter(uri, issuerName, useCrlIfThisUpdatedAfter, expiringAfter, maxCrlTimeout);
        }

        /// <summary>
        /// Implements <see cref="ICrlStore.GetIssuedAfter"/>
        /// </summary>
        /// <returns>A <see cref="Crl"/></returns>
        public virtual Crl GetIssuedAfter(Uri uri, Name issuerName, DateTimeOffset useCrlIfThisUpdatedAfter, DateTimeOffset issuedAfter, TimeSpan maxCrlTimeout)
        {
            return getCrl(uri, issuerName, useCrlIfThisUpdatedAfter, crl => crl.ThisUpdate > issuedAfter, maxCrlTimeout)
                ?? LappClient.Instance.GetIssuedAfter(uri, issuerName, useCrlIfThisUpdatedAfter, issuedAfter, maxCrlTimeout);
        }


        /// <summary>
        /// Gets a <see cref="Crl"/> from a CRL endpoint.
        /// </summary>
        /// <param name="uri">The CRL endpoint</param>
        /// <param name="issuerName">The name of the CRL issuer</param>
        /// <param name="useCrlIfThisUpdatedAfter">A cached CRL is only used if it was updated before this date</param>
        /// <param name="isCrlValidFunc">Decides whether a CRL is acceptable</param>
        /// <param name="maxCrlTimeout">The maximum time to wait for a CRL</param>
        /// <returns>A <see cref="Crl"/></returns>
        private Crl getCrl(Uri uri, Name issuerName, DateTimeOffset useCrlIfThisUpdatedAfter, Predicate<Crl> isCrlValidFunc, TimeSpan maxCrlTimeout)
        {
            // This runs first on every lookup so the background download exists before the cache
            // is read. getCrlWhenAvailable relies on it having recorded a start time for this URI.
            CheckAndStartPreemptiveCrl(uri);

            Crl crl;
            // A cached CRL qualifies only if it was issued before the cutoff and passes the
            // caller's test. A CRL issued at or after useCrlIfThisUpdatedAfter is never taken from
            // the cache here.
            if (LocalCrlCache.Instance.TryGet(uri, out crl) && crl.ThisUpdate < useCrlIfThisUpdatedAfter && isCrlValidFunc(crl))
            {
                return crl;
            }

            // A zero timeout means the cache alone may answer, with no download and no waiting.
            if (maxCrlTimeout == TimeSpan.Zero)
            {
                return null;
            }

            // Once the current time has reached the cutoff, any CRL fetched now would be issued
            // too late to qualify, so no download is tried.
            if (PkiTimeProvider.Now >= useCrlIfThisUpdatedAfter)
            {
                Logger.Trace("The procedure started after {1}, so a new CRL will be needed for {0}", uri, useCrlIfThisUpdatedAfter);
                return null;
            }

            // In preemptive mode this call only polls the cache that the background task fills. It
            // never downloads directly.
            if (PkiConfig.PreemptiveCrlDownload)
            {
                return getCrlWhenAvailable(uri, useCrlIfThisUpdatedAfter, isCrlValidFunc, maxCrlTimeout);
            }

            byte[] encodedCrl = null;
            try
            {
                // A download failure is only logged, leaving encodedCrl null. The decode below
                // then fails and the LAPP fallback runs.
                encodedCrl = InternalUtil.DownloadData(uri, PkiConfig.CrlDownloadTimeout, "CRL", null);
            }
            catch (Exception ex)
            {
                Logger.Warning(ex, "Failed to download CRL from {0}", uri);
            }
            // The LAPP service is also asked when the endpoint's CRL decodes but is older than the
            // cached one. If LAPP fails too, that decoded but stale CRL is discarded.
            if (!InternalUtil.TryDecodeCrl(encodedCrl, uri, out crl) || !LocalCrlCache.Instance.IsLatestCrl(uri, crl))
            {
                crl = null;
                encodedCrl = LappClient.Instance.DownloadLatestCrl(uri);

                // try to decode received bytes as CRL
                Crl lappCrl;
                if (InternalUtil.TryDecodeCrl(encodedCrl, uri, out lappCrl))
                {
                    crl = lappCrl;
                    Logger.Trace($"Successfully downloaded CRL from LAPP service for issuer {uri}");
                }
            }

            if (crl == null)
            {
                return null;
            }

            // log CRL info
            Logger.Trace($"Successfully downloaded CRL#{crl.CrlNumber} ({crl.ThisUpdate} to {crl.NextUpdate}) from {uri.AbsoluteUri}");

            // The downloaded CRL is cached even when it fails isCrlValidFunc, so a later call with
            // a looser test can still use it.
            LocalCrlCache.Instance.Set(uri, crl);


            if (!isCrlValidFunc(crl))
            {
                Logger.Trace("The CRL downloaded from {0} was not valid", uri);
                return null;
            }
            return crl;
        }

        private Crl getCrlWhenAvailable(Uri uri, DateTimeOffset useCrlIfThisUpdatedAfter, Predicate<Crl> isCrlValidFunc, TimeSpan maxCrlTimeout)
        {
            // The deadline counts from the first verification that started this URI's preemptive
            // download, not from this call. For example, a start at 10:00:00 with a 30 s timeout
            // ends polling at 10:00:30 whenever the call is made. The indexer throws if that URI
            // has no recorded start time.
            DateTimeOffset startTime;
            lock (preemtiveCrlDownloadTaskMap)
            {
                startTime = preemtiveCrlDownloadTimeMap[uri.ToString()];
            }
            var timeOutTime = startTime + maxCrlTimeout;

            // The cache is polled every 500 ms until the timeout or the cutoff passes, whichever
            // comes first. This blocks the calling thread.
            while (PkiTimeProvider.Now < timeOutTime && PkiTimeProvider.Now < useCrlIfThisUpdatedAfter)
            {
                Crl crl;
                if (LocalCrlCache.Instance.TryGet(uri, out crl) && crl.ThisUpdate < useCrlIfThisUpdatedAfter && isCrlValidFunc(crl))
                {
                    return crl;
                }
                Task.WaitAll(Task.Delay(TimeSpan.FromMilliseconds(500)));
            }
            Logger.Warning("No CRL available from {0}s timeout or the simulation time as passed to the next CRL Download", maxCrlTimeout.TotalSeconds);
            return null;
        }

        /// <summary>
        /// Verifies if a Preemptive CRL Download should be started and request the respective task
        /// </summary>
        /// <param name="uri">Specifies the URI of the CA whose CRLs is to be downloaded</param> 
        internal void CheckAndStartPreemptiveCrl(Uri uri)
        {
            // The lookup is checked inside the lock so only one task is started per URI. The time
            // map is written under the same lock.
            if (PkiConfig.PreemptiveCrlDownload)
            {
                lock (preemtiveCrlDownloadTaskMap)
                {
                    if (!preemtiveCrlDownloadTaskMap.ContainsKey(uri.ToString()))
                    {
                        PreemptiveDownload preemtiveCrlDownload = new PreemptiveDownload(uri);
                        preemtiveCrlDownloadTaskMap[uri.ToString()] = preemtiveCrlDownload.StartPreemptiveDownload();
                        preemtiveCrlDownloadTimeMap[uri.ToString()] = PkiTimeProvider.Now;
                    }
                }
            }
        }
    }
}
