using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.DataProtection
{
    /// <summary>
    /// Locates a certificate appropriate for data protection, generally for encryption of key material.
    /// </summary>
    public class CustomCertificateResolver : ICertificateResolver
    {
        /// <summary>
        /// Gets the first X.509 data protection certificate with the specified thumbprint in the
        /// current user's or the local machine's "My" key store.
        /// </summary>
        /// <param name="thumbprint">The hex-encoded certificate thumbprint to match.</param>
        /// <returns>
        /// The first X.509 data protection certificate with the specified thumbprint in the current
        /// user's or the local machine's "My" key store, or <c>null</c> if no such certificate is found.
        /// </returns>
        public virtual X509Certificate2? ResolveCertificate(string thumbprint)
        {
            if (thumbprint == null)
            {
                throw new ArgumentNullException(nameof(thumbprint));
            }
            // Null was handled above, so this only rejects the empty string.
            if (string.IsNullOrEmpty(thumbprint))
            {
                throw new ArgumentException("The thumbprint cannot be empty", nameof(thumbprint));
            }

            // The current user's store is searched first; the local machine's store is only
            // consulted when no match is found there.
            return getCertificateFromStore(StoreLocation.CurrentUser, thumbprint) ??
                getCertificateFromStore(StoreLocation.LocalMachine, thumbprint);
        }

        private static X509Certificate2? getCertificateFromStore(StoreLocation location, string thumbprint)
        {
            X509Store? store = new X509Store(location);
            try
            {
                // OpenExistingOnly keeps a missing store from being created; the failure is caught
                // below and treated as not found.
                store.Open(OpenFlags.OpenExistingOnly);
                // Passing false for validOnly returns matches regardless of expiry or chain
                // validity.
                X509Certificate2Collection enumerator = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);

                return enumerator != null && enumerator.Count > 0 ? enumerator[0] : null;
            }
            catch (CryptographicException)
            {
                return null;
            }
            finally
            {
                store.Close();
            }
        }
    }
}
