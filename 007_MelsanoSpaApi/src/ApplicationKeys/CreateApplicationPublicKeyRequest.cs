/*
 * Request body for registering a certificate-based key, with a required Description and an
 * optional expiry. The class attribute is given CertificateFile and CertificateContent, the two
 * ways the certificate can arrive: as an upload reference or as raw bytes.
 */
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.ApplicationKeys
{
    [AtLeastOneProperty(nameof(CertificateFile),nameof(CertificateContent))]
    public class CreateApplicationPublicKeyRequest
    {
        [Required]
        public string Description { get; set; }

        public DateTimeOffset? ExpiresOn { get; set; }
        public UploadModel CertificateFile { get; set; }
        public byte[] CertificateContent { get; set; }        
    }
}
