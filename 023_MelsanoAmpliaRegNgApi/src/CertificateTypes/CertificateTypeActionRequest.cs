/*
 * Requests an action on a certificate type, with a required non-default action kind and an
 * optional description of up to 500 characters.
 */
using Melsano.DataAnnotations;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.CertificateTypes
{
    public class CertificateTypeActionRequest
    {
        [RequiredNonDefault]
        public CertificateTypeActionTypes Type { get; set; }

        [MaxLength(500)]
        public string Description { get; set; }
    }
}
