/*
 * Request shapes for certification authorities. The create request adds a Cnpj that must be
 * present and pass Melsano.DataAnnotations' Cnpj check, on top of AmpliaCaId and the segregation
 * flag.
 */
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities
{
    public class CertificationAuthorityBaseRequest : AuthorityBaseRequest
    {
        public Guid? AmpliaCaId { get; set; }

        public bool AllowConfirmationSegregation { get; set; }
    }

    public class CertificationAuthorityCreateRequest : CertificationAuthorityBaseRequest
    {
        [Required]
        [Cnpj]
        public string Cnpj { get; set; }
    }
}
