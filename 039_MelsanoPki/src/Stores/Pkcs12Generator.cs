using BC = Org.BouncyCastle;
namespace Melsano.Pki.Stores
{
    using Org.BouncyCastle.Pkcs;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.X509;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using SX509 = System.Security.Cryptography.X509Certificates;

    /// <summary>
    /// Allows the generation of a PKCS#12 archive from memory.
    /// 
    /// Simply instantiate the class, add entries, and call Generate()
    /// </summary>
    public class Pkcs12Generator
    {

        private Pkcs12Store store;


        /// <summary>
        /// Initializes a new editable instance of a PKCS#12 archive
        /// </summary>
        public Pkcs12Generator()
        {
            store = new Pkcs12StoreBuilder().Build();
        }

        /// <summary>
        /// Adds a new key entry. If an entry with the specified alias already exists, it is overwritten.
        /// </summary>
        /// <param name="alias">The key alias.</param>
        /// <param name="privateKey">The certificate's private key.</param>
        /// <param name="certificates">IEnumerable containing the certificate itself followed by its issuer certificate chain, if any.</param>
		[Obsolete("Use overload with separate certificate and CA certificates")]
        public void AddKeyEntry(string alias, AsymmetricAlgorithm privateKey, IEnumerable<SX509.X509Certificate> certificates)
        {
            // BouncyCastle expects the end-entity certificate first and then its issuers, so the
            // caller's order is written unchanged.
            store.SetKeyEntry(alias, new AsymmetricKeyEntry(PrivateKey.GetInstance(privateKey).ExportBC()),
                               certificates.ToList().ConvertAll<X509CertificateEntry>(cert => getCertEntry(cert)).ToArray());
        }

        /// <summary>
        /// Adds a new key entry. If an entry with the specified alias already exists, it is overwritten.
        /// </summary>
        /// <param name="alias">The key alias.</param>
        /// <param name="privateKey">The certificate's private key.</param>
        /// <param name="certificates">IEnumerable containing the certificate itself followed by its issuer certificate chain, if any.</param>
		[Obsolete("Use overload with separate certificate and CA certificates")]
        public void AddKeyEntry(string alias, AsymmetricAlgorithm privateKey, IEnumerable<PKCertificate> certificates)
        {
            // Each certificate is converted to the platform type and back through its encoded
            // bytes, which keeps the order given.
            AddKeyEntry(alias, privateKey, certificates.ToList().ConvertAll(cert => new SX509.X509Certificate(cert.EncodedValue)));
        }

        /// <summary>
        /// Adds a new key entry. If an entry with the specified alias already exists, it is overwritten.
        /// </summary>
        /// <param name="alias">The key alias.</param>
        /// <param name="privateKey">The certificate's private key.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="caCertificates">The chain certificates (optional)</param>
        public void AddKeyEntry(string alias, AsymmetricAlgorithm privateKey, PKCertificate certificate, IEnumerable<PKCertificate> caCertificates = null)
        {
            AddKeyEntry(alias, PrivateKey.GetInstance(privateKey), certificate, caCertificates);
        }

        /// <summary>
        /// Adds a new key entry. If an entry with the specified alias already exists, it is overwritten.
        /// </summary>
        /// <param name="alias">The key alias.</param>
        /// <param name="privateKey">The certificate's private key.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="caCertificates">The chain certificates (optional)</param>
        public void AddKeyEntry(string alias, PrivateKey privateKey, PKCertificate certificate, IEnumerable<PKCertificate> caCertificates = null)
        {
            if (certificate == null)
            {
                // These checks run before the chain is built, so a null argument leaves the store
                // unchanged.
                throw new ArgumentNullException("certificate");
            }
            if (privateKey == null)
            {
                throw new ArgumentNullException("privateKey");
            }
            if (alias == null)
            {
                throw new ArgumentNullException("alias");
            }

            // merges the chain with the certificate itself and converts to List
            var allOrderedCertificates = new List<PKCertificate>() { certificate };
            if (caCertificates != null)
            {
                // caCertificates is enumerated twice here, once to count and once to add. A lazy
                // sequence is therefore evaluated twice.
                if (caCertificates.Count() > 0)
                {
                    allOrderedCertificates.AddRange((caCertificates));
                }
            }

            store.SetKeyEntry(alias, new AsymmetricKeyEntry(privateKey.ExportBC()),
                               allOrderedCertificates.ToList().ConvertAll(cert => getCertEntry(cert)).ToArray());
        }

        /// <summary>
        /// Adds a new certificate entry. If an entry with the specified alias already exists, it is overwritten.
        /// </summary>
        /// <param name="alias">The certificate alias.</param>
        /// <param name="certificate">The certificate.</param>
        public void AddCertificateEntry(string alias, System.Security.Cryptography.X509Certificates.X509Certificate certificate)
        {
            store.SetCertificateEntry(alias, getCertEntry(certificate));
        }

        /// <summary>
        /// Adds a new certificate entry. If an entry with the specified alias already exists, it is overwritten.
        /// </summary>
        /// <param name="alias">The certificate alias.</param>
        /// <param name="certificate">The certificate.</param>
        public void AddCertificateEntry(string alias, PKCertificate certificate)
        {
            store.SetCertificateEntry(alias, getCertEntry(certificate));
        }

        private X509CertificateEntry getCertEntry(SX509.X509Certificate cert)
        {
            return getCertEntry(cert.GetRawCertData());
        }

        private X509CertificateEntry getCertEntry(PKCertificate cert)
        {
            return getCertEntry(cert.EncodedValue);
        }

        private X509CertificateEntry getCertEntry(byte[] certValue)
        {
            // All overloads come through here, so every certificate is parsed as DER X.509. Bytes
            // that are not a valid certificate throw from the add call.
            return new X509CertificateEntry(new BC.X509.X509Certificate(X509CertificateStructure.GetInstance(InternalUtil.ToAsn1Object(certValue))));
        }

        /// <summary>
        /// Generates the PKCS#12 archive represented by this instance.
        /// </summary>
        /// <param name="password">The password (pin) to protect the file.</param>
        /// <returns>The contents of the generated PKCS#12 archive, as a <see cref="System.Byte"/> array.</returns>
        public byte[] Generate(string password)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // A fresh SecureRandom supplies the salt and IV each time, so two calls with the
                // same entries give different bytes. A null password throws at ToArray.
                store.Save(ms, password.ToArray(), new SecureRandom());
                return ms.ToArray();
            }
        }
    }
}
