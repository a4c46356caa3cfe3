/*
 * Request requiring a download option that passes RequiredNonDefault and a non-empty State string.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class DownloadCertificateRequest {
        [RequiredNonDefault]
        public CertificateDownloadOptions DownloadOption { get; set; }
        [Required]
        public string State { get; set; }
    }
}
