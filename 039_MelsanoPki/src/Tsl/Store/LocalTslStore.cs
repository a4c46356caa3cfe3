using Melsano.Pki.Tsl.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melsano.Pki.Tsl.Store
{

	/// <summary>
	/// Gerencia a cache local das TSLs. As TSLs são gravadas em uma pasta no disco e também guardadas em memória. Isso minimiza
	/// a necessidade de realizar downloads de TSLs.
	/// </summary>
	/// 
	/// <remarks>
	/// Acesso e geração de TSL é uma tarefa complexa, trabalhosa, delicada e custosa (consome processamento e tráfego de rede).
	/// Por isso, concentramos esta tarefa no núcleo do kit, de modo que diferentes módulos do kit possam compartilhar as TSLs.
	/// </remarks>
	internal class LocalTslStore {
		/// <summary>
		/// Created on first use of Instance without locking, so two threads racing on first access
		/// can each build a store and each load the cache directory.
		/// </summary>
		private static LocalTslStore _instance;
		private Dictionary<string, TrustServiceListInfo> _store;

		private LocalTslStore() {
			_store = new Dictionary<string, TrustServiceListInfo>();
			loadTslsFromCache();
		}

		public static LocalTslStore Instance {
			get {
				if (_instance == null) {
					_instance = new LocalTslStore();
				}
				return _instance;
			}
		}

		public TrustServiceListInfo Get(Uri schemeUri) {
			// The key is the uppercase hex SHA-1 of the absolute URI, 40 characters, and the same
			// string is the cache file name, so disk entries and memory entries share keys.
			string uriDigest = getUriDigest(schemeUri);
			TrustServiceListInfo tslEntry = getFromStore(uriDigest);

			// An entry whose validity has passed stays in the dictionary but is reported as
			// absent, which makes callers download it again.
			if (tslEntry != null && tslEntry.SchemeInfo.IsInsideValidity) { /*check for date*/
				return tslEntry;
			}
			return null;
		}

		/// <summary>
		/// Runs only from the constructor, so this is the one place disk entries enter memory;
		/// later writes go through Set.
		/// </summary>
		private void loadTslsFromCache() {
			lock (_store) {
				try {
					// If the cache folder cannot be listed, the store starts empty and every list
					// is downloaded on first request.
					var cacheFileNames = Directory.GetFiles(InternalUtil.TslCachePath);
					foreach (var cacheFileName in cacheFileNames) {
						try {
							// A file that fails to decode is skipped with a warning, so one
							// damaged file does not stop the rest from loading.
							XmlTsl tslInfo = XmlTsl.Decode(File.ReadAllBytes(cacheFileName));

							if (tslInfo.SchemeInfo.IsInsideValidity) {  //check for date, don't load expired TSLs
								// The file name is used as the key, so this matches the keys from
								// getUriDigest only for files written by Set.
								_store.Add(Path.GetFileName(cacheFileName), tslInfo);
							}
						}
						catch (Exception ex) {
							Logger.Warning(ex, "Failed to read cache TSL from file {0}", cacheFileName);
						}
					}
				}
				catch (Exception ex) {
					Logger.Warning(ex, "Failed to retrieve listo of cached TSLs");
				}
			}
		}

		public void Set(Uri schemeUri, TrustServiceListInfo tsl) {
			string uriDigest = getUriDigest(schemeUri);

			lock (_store) {
				// Memory is updated before the disk write, so a failed write still leaves the new
				// list usable until the process ends.
				_store[uriDigest] = tsl;

				try {

					// The write happens while the lock is held, so concurrent Set calls for the
					// same URI cannot interleave their file contents.
					File.WriteAllBytes(Path.Combine(InternalUtil.TslCachePath, uriDigest), tsl.GetEncoded());
				}
				catch (Exception ex) {
					Logger.Warning(ex, "Failed to save TSL to cache directory. Uri: {0}, Digest: {1}", schemeUri, uriDigest);
				}
			}
		}

		private TrustServiceListInfo getFromStore(string uriDigest) {

			lock (_store) {
				if (!_store.ContainsKey(uriDigest)) {
					return null;
				}
				return _store[uriDigest];
			}
		}

		private static string getUriDigest(Uri schemeUri) {
			return string.Join(string.Empty, DigestAlgorithm.SHA1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(schemeUri.AbsoluteUri)).Select(b => b.ToString("X2")));
		}
	}
}
