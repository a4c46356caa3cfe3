/*
 * Wraps a Windows certificate store, opening it read-only and closing it again after each pass.
 * Load creates the store and makes one pass that tries to decode every certificate, logging the
 * ones that fail. GetCertificatesWithKey reopens the same store and returns only certificates that
 * report a private key, each paired with a WebPkiCapiKey. That key is not resolved until a CSP is
 * requested from it. A certificate whose decode or wrapping throws is logged and skipped, so the
 * list may be empty but is never null.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Pki;
using Melsano.Pki.Pkcs11;
using Melsano.Security.Cryptography;
using Melsano.Security.Cryptography.X509Certificates;

namespace Melsano.WebPKI.API.PKI
{
    public class WebPkiCertificateStore
    {
        /// <summary>
        /// Set only by initialize, so GetCertificatesWithKey needs an instance built through Load.
        /// </summary>
        private X509Store store;

        public static WebPkiCertificateStore LoadPersonalCurrentUser()
        {
            return Load(StoreName.My, StoreLocation.CurrentUser);
        }

        public static WebPkiCertificateStore Load(StoreName storeName, StoreLocation storeLocation)
        {
            var certStore = new WebPkiCertificateStore();
            // initialize leaves the store closed but keeps the X509Store object for later
            // reopening.
            certStore.initialize(storeName, storeLocation);
            return certStore;
        }

        private void initialize(StoreName storeName, StoreLocation storeLocation)
        {
            store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                var certEnumerator = store.Certificates.GetEnumerator();
                while (certEnumerator.MoveNext())
                {
                    var x509 = certEnumerator.Current;

                    // The decoded value is discarded. A failure is caught per certificate so the
                    // loop goes on to the next one.
                    try
                    {
                        // decode only to log!
                        PKCertificate cert = PKCertificate.Decode(x509.RawData);
                    }
                    catch
                    {
                        Util.Log("Could not decode certificate {0} from store {1} - {2}", x509.Subject, storeName, storeLocation);
                    }
                }
            }
            finally
            {
                // Runs even if enumeration throws, so the store is never left open.
                store.Close();
            }
        }

        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            var certs = new List<PKCertificateWithKey>();

            // Reopened on each call because initialize and earlier calls closed it.
            store.Open(OpenFlags.ReadOnly);
            try
            {
                var certEnumerator = store.Certificates.GetEnumerator();
                while (certEnumerator.MoveNext())
                {
                    var x509 = certEnumerator.Current;
                    try
                    {
                        if (x509.HasPrivateKey)
                        {
                            var cert = PKCertificate.Decode(x509.RawData);
                            // Only stores the certificate, so errors reading the key surface
                            // later, when a CSP is requested, not here.
                            var key = new WebPkiCapiKey(x509);
                            var certKey = new PKCertificateWithKey(cert, key);
                            certs.Add(certKey);
                        }
                    }
                    catch
                    {
                        Util.Log("Could not decode certificate with key {0} from store {1} - {2}", x509.Subject, store.Name, store.Location);
                    }
                }
            }
            finally
            {
                store.Close();
            }

            return certs;
        }
    }
}
