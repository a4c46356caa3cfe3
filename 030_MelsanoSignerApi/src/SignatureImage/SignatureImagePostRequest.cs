/*
 * Carries a certificate identifier plus a name, image storage id and MIME type for a post request.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.SignatureImage
{
    public class SignatureImagePostRequest
    {
        /// <summary>
        /// Only this property carries a validation attribute, so the string properties below may be
        /// null.
        /// </summary>
        [Required]
        public Guid CertificateId { get; set; }

        public string Name { get; set; }

        public string ImageStorageId { get; set; }

        public string MimeType { get; set; }
    }
}
