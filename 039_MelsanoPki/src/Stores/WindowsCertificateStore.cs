using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// The certificates with keys of a platform certificate store (e.g. the current user's
    /// personal store).
    /// </summary>
    public class WindowsCertificateStore
    {
        private readonly StoreName storeName;
        private readonly StoreLocation storeLocation;

        private WindowsCertificateStore(StoreName storeName, StoreLocation storeLocation)
        {
            this.storeName = storeName;
            this.storeLocation = storeLocation;
        }

        public static WindowsCertificateStore LoadPersonalCurrentUser()
        {
            return new WindowsCertificateStore(StoreName.My, StoreLocation.CurrentUser);
        }

        /// <summary>
        /// The certificates of the store that have a private key; one that cannot be read is
        /// logged and skipped.
        /// </summary>
        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            var result = new List<PKCertificateWithKey>();
            using (var store = new X509Store(storeName, storeLocation))
            {
                store.Open(OpenFlags.ReadOnly);
                foreach (var cert in store.Certificates)
                {
                    if (!cert.HasPrivateKey)
                    {
                        continue;
                    }
                    try
                    {
                        result.Add(new PKCertificateWithKey(PKCertificate.Decode(cert.RawData), new CapiKey(cert)) { CapiCertificate = cert });
                    }
                    catch (Exception ex)
                    {
                        Logger.Warning(ex, "Error loading certificate {0} of the {1} store", cert.Thumbprint, storeName);
                    }
                }
            }
            return result;
        }
    }
}
