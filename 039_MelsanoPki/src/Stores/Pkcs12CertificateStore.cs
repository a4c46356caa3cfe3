using BC = Org.BouncyCastle;
namespace Melsano.Pki.Stores
{
    using Org.BouncyCastle.Pkcs;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Numerics;
    using Melsano.Pki;
    using Melsano.Pki.Util.Licensing;

    /// <summary>
    /// A certificate store based on a PKCS#12 file
    /// </summary>
    public class Pkcs12CertificateStore : ICertificateStore
    {
        private MemoryCertificateStore memoryCertificateStore;
        private List<PKCertificateWithKey> certificatesWithKey = null;
        private List<PKCertificate> certificates;

        /// <summary>
        /// Obtains the certificates in the store.
        /// </summary>
        /// <value>
        /// The certificates.
        /// </value>
        public List<PKCertificate> Certificates
        {
            get { return certificates; }
            set { certificates = value; }
        }

        private Pkcs12CertificateStore()
        {
            // The license check runs before anything is allocated, so an unlicensed caller fails
            // before the archive is read.
            LicenseManager.Check(Features.Certificate);

            memoryCertificateStore = new MemoryCertificateStore();
            certificatesWithKey = new List<PKCertificateWithKey>();
            Certificates = new List<PKCertificate>();
        }



        /// <summary>
        /// Loads a PKCS#12 archive from a byte array
        /// </summary>
        /// <param name="pkcs12Content">The PKCS#12 content</param>
        /// <param name="password">The store password (pin)</param>
        public static Pkcs12CertificateStore Load(byte[] pkcs12Content, string password)
        {
            var store = new Pkcs12CertificateStore();
            store.initialize(pkcs12Content, password);
            return store;
        }

        private void initialize(byte[] pkcs12Content, string password)
        {
            // loads the PKCS#12. Bouncy Castle's Pkcs12Store always loads the entire file, so let's not even bother doing lazy stuff
            Pkcs12Store pkcs12;
            using (var ms = new MemoryStream(pkcs12Content))
            {
                try
                {
                    // A null password is treated as an empty one.
                    pkcs12 = new BC.Pkcs.Pkcs12StoreBuilder().Build();
                    pkcs12.Load(ms, (password ?? string.Empty).ToCharArray());
                }
                catch (Exception ex)
                {
                    // BouncyCastle reports a bad password only through the exception message, so
                    // the text is matched to raise IncorrectPinException. Any other failure is
                    // rethrown unchanged.
                    if (ex.Message.Contains("wrong password"))
                    {
                        throw new IncorrectPinException();
                    }
                    throw;
                }
            }

            // add all certificates
            foreach (string alias in pkcs12.Aliases)
            {
                // Each alias is decoded on its own, so one broken certificate is logged and
                // skipped instead of failing the whole load.
                try
                {
                    var cert = PKCertificate.Decode(pkcs12.GetCertificate(alias).Certificate.GetEncoded());
                    Certificates.Add(cert);
                }
                catch
                {
                    Logger.Warning("Error loading certificate {0} of PKCS#12 store", alias);
                }
            }
            // The lookup store must hold every certificate before the second pass, because
            // key-bearing certificates decoded with this store as their issuer source are resolved
            // against it.
            memoryCertificateStore.AddRange(Certificates);

            // populate certificate lists
            foreach (string alias in pkcs12.Aliases)
            {
                try
                {
                    var keyEntry = pkcs12.GetCertificate(alias);
                    var privateKey = pkcs12.GetKey(alias);
                    // Only aliases that have a private key become PKCertificateWithKey entries.
                    // Aliases with a certificate only remain in Certificates.
                    if (privateKey != null)
                    {
                        var privateKeyWrapper = PrivateKey.GetInstance(privateKey.Key);
                        // When the archive holds more than one certificate, the certificate is
                        // decoded with this store attached, so its chain can be taken from the
                        // other entries. A lone certificate is decoded with no store.
                        var cert = Certificates.Count > 1 ? PKCertificate.Decode(keyEntry.Certificate.GetEncoded(), this) : PKCertificate.Decode(keyEntry.Certificate.GetEncoded());
                        certificatesWithKey.Add(new PKCertificateWithKey(cert, privateKeyWrapper));
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warning(ex, "Error loading certificate {0} of PKCS#12 store", alias);
                }
            }

        }

        /// <summary>
        /// Gets all the certificates and their respective private keys
        /// </summary>
        /// <returns>A list of <see cref="PKCertificateWithKey"/></returns>
        public List<PKCertificateWithKey> GetCertificatesWithKey()
        {
            // This returns the live list, not a copy, so changes by a caller affect the store.
            return certificatesWithKey;
        }

        #region ICertificateStore members

        /// <summary>
        /// Gets a certificate by its issuer name and serial number
        /// </summary>
        /// <param name="issuerName">The certificate Issuer's Name is the Subject field of the certificate issuer</param>
        /// <param name="serialNumber">The certificate serial number</param>
        /// <returns>The certificate, or null if it could not be found</returns>
        public PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber)
        {
            return memoryCertificateStore.GetCertificate(issuerName, serialNumber);
        }

        /// <summary>
        /// Gets a certificate by its key identifier.
        /// </summary>
        /// <param name="keyIdentifier">The key identifier.</param>
        /// <returns>
        /// The certificate, or null if it could not be found
        /// </returns>
        public PKCertificate GetCertificate(byte[] keyIdentifier)
        {
            return memoryCertificateStore.GetCertificate(keyIdentifier);
        }

        /// <summary>
        /// Gets a list of certificates with the specified subject name.
        /// </summary>
        /// <param name="subjectName"> The certificate's subject name.
        /// </param>
        /// <returns>
        /// The certificates, if they exist.
        /// </returns>
        public List<PKCertificate> GetCertificates(Name subjectName)
        {
            return memoryCertificateStore.GetCertificates(subjectName);
        }

        #endregion ICertificateStore members
    }
}
