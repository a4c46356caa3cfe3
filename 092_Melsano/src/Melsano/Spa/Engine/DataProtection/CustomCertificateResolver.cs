/*
 * Looks up an X.509 certificate by thumbprint for encrypting data-protection keys. It searches the
 * current user's certificate store first and falls back to the local machine store.
 */
#pragma warning disable CS1591  // Ignore missing XML response documentation

using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;

namespace Melsano.Spa.Engine.DataProtection
{
    public class CustomCertificateResolver : ICertificateResolver
    {
        /// <summary>
        /// Throws on a null or empty thumbprint. It returns the first match from CurrentUser, else
        /// from LocalMachine, else null.
        /// </summary>
        public virtual X509Certificate2? ResolveCertificate(string thumbprint)
        {
            if (thumbprint == null)
                throw new ArgumentNullException(nameof(thumbprint));

            if (string.IsNullOrEmpty(thumbprint))
                throw new ArgumentException("The thumbprint cannot be empty", nameof(thumbprint));


            return getCertificateFromStore(StoreLocation.CurrentUser, thumbprint)
                   ?? getCertificateFromStore(StoreLocation.LocalMachine, thumbprint);
        }


        private static X509Certificate2? getCertificateFromStore(StoreLocation location, string thumbprint)
        {
            var store = new X509Store(location);
            try
            {
                store.Open(OpenFlags.OpenExistingOnly);
                // Passing false returns expired or otherwise invalid certificates too.
                // OpenExistingOnly makes a missing store raise CryptographicException, which
                // becomes null so the next location is tried; the store is closed either way.
                var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                return certificates != null && certificates.Count > 0
                    ? certificates[0]
                    : null;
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
