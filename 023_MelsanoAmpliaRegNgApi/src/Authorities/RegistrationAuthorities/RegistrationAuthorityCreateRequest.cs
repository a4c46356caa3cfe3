/*
 * Create-only fields: the parent certification authority id and a required Cnpj.
 */
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities
{
    public class RegistrationAuthorityCreateRequest : RegistrationAuthorityBaseRequest
    {
        /// <summary>
        /// Non-nullable and unvalidated, so an omitted id arrives as Guid.Empty.
        /// </summary>
        public Guid CertificationAuthorityId { get; set; }

        [Required]
        [Cnpj]
        public string Cnpj { get; set; }
    }
}
