using Melsano.TelreTo.Api;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Melsano.TelreTo.Client
{
    /// <summary>
    /// Provides as means to reference a certificate in the signature preparation.
    /// </summary>
    public class CertificateReference
    {
        /// <summary>
        /// Reference a certificate from its raw content.
        /// </summary>
        /// <param name="content">The contents of the certificate file</param>
        /// <returns>A new <see cref="CertificateReference"/></returns>
        public static CertificateReference FromBytes(byte[] content)
        {
            // A null or empty array is rejected here, so content is never null or empty when built
            // through this method.
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            if (content.Length == 0)
            {
                throw new ArgumentException("Cannot reference certificate consisting of 0 bytes", nameof(content));
            }
            return new CertificateReference(content: content);
        }

        /// <summary>
        /// Reference a certificate from a PEM string.
        /// </summary>
        /// <param name="pem">The PEM-encoded string of the certificate</param>
        /// <returns>A new <see cref="CertificateReference"/></returns>
        public static CertificateReference FromPem(string pem)
        {
            if (pem == null)
            {
                throw new ArgumentNullException(nameof(pem));
            }
            // The null case is already handled above, so this only rejects the empty string.
            if (string.IsNullOrEmpty(pem))
            {
                throw new ArgumentException("Cannot reference certificate consisting of an empty PEM string", nameof(pem));
            }
            // ASCII encoding assumes the PEM text is plain ASCII; characters outside that range
            // become replacement bytes.
            return new CertificateReference(content: Encoding.ASCII.GetBytes(pem));
        }

        /// <summary>
        /// Reference a certificate from a <see cref="X509Certificate2"/>.
        /// </summary>
        /// <param name="cert"><see cref="X509Certificate2"/> corresponding to the certificate</param>
        /// <returns>A new <see cref="CertificateReference"/></returns>
        public static CertificateReference FromX509Certificate2(X509Certificate2 cert)
        {
            // RawData is the DER encoding, so this reference carries bytes, not an ID.
            return FromBytes((cert ?? throw new ArgumentNullException(nameof(cert))).RawData);
        }

        /// <summary>
        /// Reference a certificate by its database ID.
        /// </summary>
        /// <param name="certificateId">The database ID of the certificate</param>
        /// <returns>A new <see cref="CertificateReference"/></returns>
        public static CertificateReference FromCertificateId(Guid certificateId)
        {
            // Guid.Empty is rejected because it cannot identify a stored certificate.
            if (certificateId == default)
            {
                throw new ArgumentException($"Bad certificateId: {certificateId}", nameof(certificateId));
            }
            return new CertificateReference(id: certificateId);
        }

        private readonly byte[] content;
        private readonly Guid? id = null;

        /// <summary>
        /// Exactly one of content or id is set by the factories; the model sends the other as null.
        /// </summary>
        private CertificateReference(byte[] content = null, Guid? id = null)
        {
            this.content = content;
            this.id = id;
        }

        /// <summary>
        /// Sends the ID or the raw bytes; the service receives whichever one was set.
        /// </summary>
        internal CertificateReferenceModel ToModel()
        {
            return new CertificateReferenceModel
            {
                Id = id,
                Content = content,
            };
        }
    }
}
