/*
 * Public certificate search for Paraguay: a required captcha, a type checked by
 * RequiredNonDefault, and a required identification of at most 20 characters.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PublicCertificateSearchParaguayRequest
    {
        [Required]
        public string Captcha { get; set; }

        [RequiredNonDefault]
        public ParaguayDocumentTypes IdentificationType { get; set; }

        [Required]
        [MaxLength(20)]
        public string Identification { get; set; }
    }
}
