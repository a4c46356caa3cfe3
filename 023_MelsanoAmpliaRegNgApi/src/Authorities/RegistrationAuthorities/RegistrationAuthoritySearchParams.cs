/*
 * Narrows AuthoritySearchParams to one certification authority id, which is Guid.Empty unless set.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities
{
    public class RegistrationAuthoritySearchParams : AuthoritySearchParams
    {
        public Guid CertificationAuthorityId { get; set; }
    }
}
