namespace Melsano.Pki.Stores
{
    using Org.BouncyCastle.Asn1;
    using Org.BouncyCastle.Asn1.Cms;
    using Org.BouncyCastle.Asn1.X509;
    using Org.BouncyCastle.X509;
    using Org.BouncyCastle.X509.Store;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using System.Text;

    /// <summary>
    /// A certificate store based on a PKCS#7 file
    /// </summary>
    public class Pkcs7CertificateStore : ICertificateStore
    {

        private MemoryCertificateStore store;

        /// <summary>
        /// Obtains the certificates in the store.
        /// </summary>
        /// <value>
        /// The certificates.
        /// </value>
        public List<PKCertificate> Certificates
        {
            get { return certificates; }
        }

        private List<PKCertificate> certificates;

        /// <summary>
        /// Initializes a new instance from a content info instance representing a signed-data
        /// </summary>
        /// <param name="content">A content info instance</param>
        /// <exception cref="InvalidParameterException">If the content is not a signed-data</exception>
        internal Pkcs7CertificateStore(ContentInfo content)
        {
            // Only signed-data content is accepted. A missing content type counts as the wrong
            // type, so it cannot raise a null error.
            if (content.ContentType == null || content.ContentType.Id != CmsContentType.SignedData.Oid)
            {
                throw new InvalidParameterException("Content is not a PKCS#7 signed-data");
            }

            certificates = new List<PKCertificate>();

            // Certificates that fail to decode are logged and skipped, so the store may hold fewer
            // certificates than the PKCS#7 lists.
            foreach (var item in SignedData.GetInstance(content.Content).Certificates)
            {
                try
                {
                    certificates.Add(PKCertificate.Decode(((Asn1Object)item).GetDerEncoded()));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error loading certificate bytes — invalid PKCS#7");
                }
            }

            store = new MemoryCertificateStore(certificates);
        }

        /// <summary>
        /// Decodes a PKCS#7 and returns an instance of Pkcs7CertificateStore
        /// </summary>
        /// <param name="content">The PKCS#7 content</param>
        /// <returns>A new instance of Pkcs7CertificateStore</returns>
        public static Pkcs7CertificateStore Decode(string content)
        {
            // The string is expected to be PEM text. Its UTF-8 bytes go through the same
            // PEM-or-BER reader as binary input.
            return Decode(Encoding.UTF8.GetBytes(content));
        }

        /// <summary>
        /// Decodes a PKCS#7 and returns an instance of Pkcs7CertificateStore
        /// </summary>
        /// <param name="content">The PKCS#7 content</param>
        /// <returns>A new instance of Pkcs7CertificateStore</returns>
        public static Pkcs7CertificateStore Decode(byte[] content)
        {
            return new Pkcs7CertificateStore(tryDecode(content));
        }

        /// <summary>
        /// Creates a PKCS#7 (without content) from a list of certificates.
        /// </summary>
        /// <param name="certificates">PKCS#7 store </param>
        /// <returns>The PKCS#7</returns>
        public static byte[] Encode(IEnumerable<PKCertificate> certificates)
        {
            // The certificate set is built in the given order, with no sorting. The false flag
            // leaves the set unsorted.
            var derSetTest = new DLSet(new Asn1EncodableVector(certificates.ToList().ConvertAll(cert => cert.GetAsn1Object()).ToArray()));
            // This is a certificates-only signed-data: no digest algorithms, no signers and no
            // content, with the inner content type set to data.
            var encapsulated = new SignedData(new DerSet(),
                                                new ContentInfo(new DerObjectIdentifier(CmsContentType.Data.Oid), null),
                                                derSetTest,
                                                null,
                                                new DerSet());

            return new ContentInfo(new DerObjectIdentifier(CmsContentType.SignedData.Oid),
                                    encapsulated).GetDerEncoded();
        }


        /// <summary>
        /// Tries to decode a PKCS#7 encoded input, with PEM enabled
        /// </summary>
        /// <param name="data">The data to be decoded</param>
        /// <returns>A ContentInfo instance</returns>
        private static ContentInfo tryDecode(byte[] data)
        {
            try
            {
                return ContentInfo.GetInstance(InternalUtil.ReadPemOrBer(data, PemObjects.Pkcs7));
            }
            catch (Exception ex)
            {
                // Any parse failure is wrapped in a single generic exception, with the original
                // kept as the inner exception.
                throw new Exception("Invalid PKCS#7 content", ex);
            }
        }

        #region ICertificateStore members

        /// <summary>
        /// Gets a certificate by its issuer name and serial number
        /// </summary>
        /// <param name="issuerName"> The certificate Issuer's Name is the Subject field of the certificate issuer</param>
        /// <param name="serialNumber">The certificate serial number</param>
        /// <returns>The certificate, or null if it could not be found</returns>
        public PKCertificate GetCertificate(Name issuerName, BigInteger serialNumber)
        {
            return store.GetCertificate(issuerName, serialNumber);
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
            return store.GetCertificate(keyIdentifier);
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
            return store.GetCertificates(subjectName);
        }

        #endregion ICertificateStore members
    }
}
