using System;
using System.Collections.Generic;
using System.IO;

namespace Melsano.Pki.Stores
{
    // o cache local de CRLs guarda sempre a CRL mais recente.

    /// <summary>
    /// Represents a local cache of CRLs in the file system.
    /// </summary>
    class LocalCrlCache
    {
        /// <summary>
        /// Keyed by the hex SHA-1 of the distribution point URI; one entry per URI, created on
        /// first use.
        /// </summary>
        private Dictionary<string, CrlCache> _crlCaches;

        private static LocalCrlCache _instance;
		/// <summary>
		/// Gets the unique instance of this class.
		/// </summary>
		public static LocalCrlCache Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new LocalCrlCache();
				}
				return _instance;
			}
		}


        /// <summary>
        /// The constructor is public, so instances other than the singleton can exist, each with
        /// its own in-memory map over the same files.
        /// </summary>
        public LocalCrlCache()
        {
            _crlCaches = new Dictionary<string, CrlCache>();
        }


        /// <summary>
        /// Returns the same CrlCache object for a digest every time, so locks on it are shared
        /// across callers.
        /// </summary>
        private CrlCache getCrlCache(string hexDigest)
        {
            CrlCache dirCache;
            lock (_crlCaches)
            {
                if (_crlCaches.ContainsKey(hexDigest))
                {
                    dirCache = _crlCaches[hexDigest];
                }
                else
                {
                    dirCache = new CrlCache();
                    _crlCaches[hexDigest] = dirCache;
                }
            }
            return dirCache;
        }


        /// <summary>
        /// Tries to get a CRL from the local cache, given its distribution point.
        /// </summary>
        /// <param name="uri">the CRL distribution point</param>
        /// <param name="crl">the CRL, if it is found on the local cache</param>
        /// <returns>true if a CRL was found, false otherwise</returns>
        public virtual bool TryGet(Uri uri, out Crl crl)
        {
            var uriDigest = getUriDigest(uri);
            var crlCache = getCrlCache(uriDigest);

            // Double-checked: the file is read at most once per URI. Checked is set even when
            // reading fails, so a bad file is not read again until Set replaces it.
            if (!crlCache.Checked)
            {
                lock (crlCache)
                {
                    if (!crlCache.Checked)
                    {
                        string filePath = null;
                        try
                        {
                            filePath = getCachePath(uriDigest);
                            var fileInfo = new FileInfo(filePath);
                            if (fileInfo.Exists)
                            {
                                crlCache.CachedCrl = Crl.Decode(File.ReadAllBytes(fileInfo.FullName));
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Warning(ex, "Failed to retrieve CRL from local cache. Uri={0}, hexDigest={1} path={2}", uri, uriDigest, filePath);
                        }
                        finally
                        {
                            crlCache.Checked = true;
                        }
                    }
                }
            }

            // This reads CachedCrl outside the lock.
            crl = crlCache.CachedCrl;
            return crl != null;
        }


        /// <summary>
        /// Caches a CRL.
        /// </summary>
        /// <param name="uri">the CRL distribution point</param>
        /// <param name="crl">the CRL</param>
        public void Set(Uri uri, Crl crl)
        {
            var uriDigest = getUriDigest(uri);
            var filePath = getCachePath(uriDigest);

            // The newer-than check runs before the lock, so it compares against the value in
            // memory at that moment.
            var crlCache = getCrlCache(uriDigest);
            if (!isLatestCrl(crlCache.CachedCrl, crl))
                return;
            
            lock (crlCache)
            {
                // Memory is updated before the file, so a failed write still leaves the new CRL in
                // use for this process.
                crlCache.CachedCrl = crl;
                crlCache.Checked = true;

                try
                {
                    File.WriteAllBytes(filePath, crl.EncodedValue);
                }
                catch
                {
                    Logger.Warning("Couldn't save file to CRL cache. URI={0} Path={1}", uri.AbsoluteUri, filePath);
                }
            }
        }


		internal void Clear()
		{
			// Only the files are deleted; CRLs already held in memory remain and are still
			// returned by TryGet.
			foreach (var file in Directory.GetFiles(InternalUtil.CRLCachePath))
			{
				File.Delete(file);
			}
        }


        /// <summary>
        /// True when nothing is cached for the URI, so a first CRL is always accepted.
        /// </summary>
        internal bool IsLatestCrl(Uri uri, Crl crl)
        {
            Crl localCrl;
            if (!TryGet(uri, out localCrl))
            {
                return true;
            }

            return isLatestCrl(localCrl, crl);
        }


        // verifica se a CRL de referência é a mais recente
        private bool isLatestCrl(Crl baseCrl, Crl crl)
        {
            // no CRL, nothing to cache
            if (crl == null)
                return false;

            // se não hab CRL local, a da srv é a mais recente
            if (baseCrl == null)
                return true;

            // se a da srv estiver espirada, não cacheamos
            if (crl.NextUpdate < PkiTimeProvider.Now)
                return false;

            // se a crl encontrada é mais recente que a local, retorna-la
            if (crl.ThisUpdate > baseCrl.ThisUpdate)
                return true;

            // if the local CRL claims to be issued more than a day in the future, it is not trusted and
            // is replaced, so that a tampered local CRL cannot block updates for its distribution point
            var threshold = TimeSpan.FromDays(1);
            // E.g. with now at noon on some day, a cached ThisUpdate later than noon the next day
            // is replaced by any unexpired CRL.
            var thresholdDate = PkiTimeProvider.Now.Add(threshold);
            if (baseCrl.ThisUpdate > thresholdDate)
                return true;

            return false;
        }


        private static string getUriDigest(Uri uri)
        {
            // AbsoluteUri is hashed, so URIs that normalize to the same AbsoluteUri share one
            // cache file.
            var uriBytes = System.Text.Encoding.UTF8.GetBytes(uri.AbsoluteUri);
            var digest = DigestAlgorithm.SHA1.ComputeHash(uriBytes);
            return string.Join(string.Empty, Array.ConvertAll(digest, x => x.ToString("x2")));
        }


        private static string getCachePath(string hexDigest)
		{
			// E.g. a digest "ab12..." is stored as "ab12....crl" in the CRL cache directory.
			return Path.Combine(InternalUtil.CRLCachePath, hexDigest + ".crl");
		}


        // classe auxiliar
        private class CrlCache
        {
            public bool Checked { get; set; }
            public Crl CachedCrl { get; set; }
        }
    }
}
