/*
 * Keeps certificates in memory, backed by a directory in which each file holds one encoded
 * certificate. The private constructor loads every file that decodes into a
 * MemoryCertificateStore. All lookups read only that memory store, never the directory.
 * AddCertificate appends to memory first and then writes the encoding to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;

namespace Melsano.Pki.Stores
{
	/// <summary>
	/// Represents a local cache of certificates in the file system.
	/// </summary>
	class LocalCertificateCache : ICertificateStore
	{
		private static LocalCertificateCache _instance;
		/// <summary>
		/// Gets the unique instance of this class.
		/// </summary>
		public static LocalCertificateCache Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new LocalCertificateCache();
				}
				return _instance;
			}
		}
		
		private MemoryCertificateStore memoryCertificateStore;


		private LocalCertificateCache()
        {
            memoryCertificateStore = new MemoryCertificateStore();
            memoryCertificateStore.AddRange(getCertificatesFromCache());
        }

		
		private List<PKCertificate> getCertificatesFromCache()
		{
			var result = new List<PKCertificate>();
			try
			{
				var files = Directory.GetFiles(InternalUtil.CertificatesCachePath);
				foreach (var file in files)
				{
					// A file that fails to read or decode is logged and skipped, so one bad entry
					// does not empty the cache. If listing the directory fails, the cache starts
					// empty.
					try
					{
						var cert = PKCertificate.Decode(File.ReadAllBytes(file));
						result.Add(cert);
					}
					catch (Exception ex)
					{
						Logger.Warning(ex, "Couldn't load certificate from cache. File {0}", file);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Warning(ex, "Couldn't list certificates from cache");
			}
			return result;
		}


		internal void AddCertificate(PKCertificate cert)
		{
			lock(memoryCertificateStore)
			{ 
                memoryCertificateStore.Add(cert);

				// A failed write is only logged: the certificate stays usable in memory but will
				// not be reloaded by a new instance.
				try
				{
					File.WriteAllBytes(Path.Combine(InternalUtil.CertificatesCachePath, getHexDigest(cert.EncodedValue)), cert.EncodedValue);
				}
				catch (Exception ex)
				{
					Logger.Warning(ex, "Couldn't save certificate to cache. Directory {0}", InternalUtil.CertificatesCachePath);
				} 
			}
		}


		private string getHexDigest(byte[] data)
		{
			var digest = DigestAlgorithm.SHA1.ComputeHash(data);
			// SHA-1 gives 20 bytes, rendered as 40 lowercase hex characters, so byte 0x0A becomes
			// "0a". Identical encodings map to the same file name, which is then overwritten.
			return string.Join(string.Empty, Array.ConvertAll(digest, x => x.ToString("x2")));
		}

        public PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber)
        {
            return memoryCertificateStore.GetCertificate(issuerName, serialNumber);
        }

        public PKCertificate GetCertificate(byte[] keyIdentifier)
        {
            return memoryCertificateStore.GetCertificate(keyIdentifier);
        }

        public List<PKCertificate> GetCertificates(Name subjectName)
        {
            return memoryCertificateStore.GetCertificates(subjectName);
        }
    }
}
