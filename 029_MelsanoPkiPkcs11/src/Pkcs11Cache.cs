/*
 * Keeps a disk cache, per token, of the encoded certificates that have a matching private key, so
 * they can be listed later without reading the token's keys. Each token gets a directory, named by
 * the uppercase hex SHA-1 of its serial number, under a base folder that the static constructor
 * creates. That directory holds one file per certificate plus a digest file. A cached set is
 * returned only while the digest file's bytes equal the token's current TokenDigest, and
 * CacheTokenCertificatesWithKey rewrites the directory when they differ. All reads and writes of
 * cache files happen under one lock on the single instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Melsano.Pki.Pkcs11
{
    internal class Pkcs11Cache
    {
        /// <summary>
        /// Serialises file access among the read, write and check methods; it belongs to the
        /// instance, so it is shared only through Instance.
        /// </summary>
        private object locker;

        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static Pkcs11Cache instance;
        
        /// <summary>
        /// Creates the base directory before any member runs; a failure is only logged by
        /// createIfNotExists.
        /// </summary>
        static Pkcs11Cache()
        {
            createIfNotExists(AppDataPath, CacheDirName);
        }

        /// <summary>
        /// Readers skip any file whose path ends with this name, so it must not collide with the
        /// 40-character hex names used for certificate files.
        /// </summary>
        private static string TokenDigestName
        {
            get
            {
                return "digest.bin";
            }
        }

        private static string CacheDirName
        {
            get
            {
                return "Pkcs11Cache";
            }
        }

        private static string AppDataPath
        {
            get
            {
                return Path.Combine(Pki.PkiConfig.TempPath, "MelsanoPKI");
            }
        }

        private static string Pkcs11Path
        {
            get
            {
                return Path.Combine(AppDataPath, CacheDirName);
            }
        }

        /// <summary>
        /// Returns the combined path, or null after logging when creation throws; an existing
        /// directory is left as it is.
        /// </summary>
        static string createIfNotExists(string path, string dirName)
        {
            var finalPath = string.Empty;

            try 
            { 
                finalPath = Path.Combine(path, dirName);
                if (!Directory.Exists(finalPath))
                {
                    Directory.CreateDirectory(finalPath);
                }
            }
            catch (Exception e) 
            {
                Logger.Error(e, "Could not create the temp dir {0}", finalPath);
                return null;
            }

            return finalPath;
        }

        public static Pkcs11Cache Instance
        {
            get
            {
                if (instance == null) {
                    instance = new Pkcs11Cache ();
                }
                return instance;
            }
        }

        private Pkcs11Cache()
        {
            this.locker = new object();
        }
        
        /// <summary>
        /// Returns null on a cache miss, on a stale digest, or when listing the directory fails.
        /// Otherwise each certificate file is decoded and paired with a Pkcs11PrivateKeyPromise, so
        /// the token's keys are not read here. Reading TokenDigest loads the token's certificates
        /// but does not log in.
        /// </summary>
        public IEnumerable<Pki.PKCertificateWithKey> GetCertificatesWithKeyForToken(Pkcs11Token token)
        {
            // The 20-byte SHA-1 of the serial number becomes a 40-character hex name, so
            // characters from the serial never reach the path directly.
            var tokenName = getHexDigest(token.TokenInfo.SerialNumber);

            var tokenPath = Path.Combine(Pkcs11Cache.Pkcs11Path, tokenName);

            if (!checkTokenCache(tokenPath, token.TokenDigest)) 
            {
                return null;
            }
            
            try 
            {
                var certificatesWithPrivKey = new List<Pki.PKCertificateWithKey> ();
                
                lock (locker) 
                {
                    foreach (var certFile in Directory.GetFiles(tokenPath)) 
                    {
                        // The digest file is the only file here that is not a certificate.
                        if (certFile.EndsWith(TokenDigestName))
                        {
                            continue;
                        }
                        
                        try
                        {
                            var cert = Pki.PKCertificate.Decode(File.ReadAllBytes(certFile));
                            
                            certificatesWithPrivKey.Add(new Pki.PKCertificateWithKey(cert, new Pkcs11PrivateKeyPromise(token, cert)));
                        } 
                        catch 
                        {
                            Logger.Warning("Error while decoding PKCS#11 cached certificate from token " + token.TokenInfo.Label + " (" + token.TokenInfo.SerialNumber + ")");
                        }
                    }
                }
                
                return certificatesWithPrivKey;
            }
            catch (Exception e) 
            {
                Logger.Error(e, "Error while loading PKCS#11 cached certificates");
                return null;
            }
        }
        
        public void CacheTokenCertificatesWithKey(Pkcs11Token token, IEnumerable<Pki.PKCertificateWithKey> certificatesWithKey)
        {
            var tokenName = getHexDigest(token.TokenInfo.SerialNumber);

            var tokenPath = Path.Combine(Pkcs11Cache.Pkcs11Path, tokenName);
            
            // A matching digest means the token's certificate set is unchanged, so nothing is
            // rewritten.
            if (checkTokenCache(tokenPath, token.TokenDigest)) 
            {
                return;
            }
           
            try 
            {
                lock (locker) 
                {
                    // Old files are deleted first so that certificates no longer on the token do
                    // not linger; this also removes the old digest file.
                    if (Directory.Exists(tokenPath))
                    {
                        foreach (var file in Directory.GetFiles (tokenPath)) 
                        {
                            File.Delete (file);
                        }
                    } 
                    else 
                    {
                        try
                        {
                            Directory.CreateDirectory(tokenPath);
                        }
                        catch(Exception ex)
                        {
                            Logger.Error(ex, "Could not create token cache dir {0}", tokenPath);
                            return;
                        }
                    }
                    
                    foreach (var cert in certificatesWithKey) 
                    {
                        // Each file name is the hex SHA-1 of the certificate's SHA-1 thumbprint,
                        // so two equal certificates in the input end up in a single file.
                        File.WriteAllBytes(Path.Combine(tokenPath, string.Join("", DigestAlgorithm.SHA1.ComputeHash(cert.Certificate.ThumbprintSHA1).Select(b => b.ToString("X2")))), cert.Certificate.EncodedValue);
                    }
                    
                    // The digest is written last. If an earlier write throws, no digest file
                    // exists, checkTokenCache returns false, and the next call writes the cache
                    // again.
                    File.WriteAllBytes (Path.Combine(tokenPath, TokenDigestName), token.TokenDigest);
                }
            }
            catch (Exception e) 
            {
                Logger.Error(e, "Error while caching certificates os token " + token.TokenInfo.Label + " (" + token.TokenInfo.SerialNumber + ")");
            }
        }

        /// <summary>
        /// True only when the directory and digest file exist and the stored bytes equal
        /// tokenDigest. Any exception, including one raised by SequenceEqual on a null digest,
        /// counts as a miss.
        /// </summary>
        private bool checkTokenCache(string tokenPath, byte[] tokenDigest)
        {
            try
            {
                var tokenDigestFile = Path.Combine(tokenPath, TokenDigestName);

                byte[] cachedDigest;
                lock (locker)
                {
                    if (!Directory.Exists(tokenPath) || !File.Exists(tokenDigestFile))
                    {
                        return false;
                    }
                    cachedDigest = File.ReadAllBytes(tokenDigestFile);
                }

                if (cachedDigest == null || !cachedDigest.SequenceEqual(tokenDigest))
                {
                    return false;
                }
                
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        /// <summary>
        /// UTF-8 bytes are hashed with SHA-1, and each byte becomes two uppercase hex digits, e.g.
        /// 0x0A gives "0A".
        /// </summary>
        private string getHexDigest(string s)
        {
            return string.Join("", Pki.DigestAlgorithm.SHA1.ComputeHash(System.Text.Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }
    }
}
