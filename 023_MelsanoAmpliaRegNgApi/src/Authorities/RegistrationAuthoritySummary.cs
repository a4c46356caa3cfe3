/*
 * Authority summary that also records the parent certification authority id.
 */
using System;

namespace Melsano.AmpliaRegNg.Api.Authorities
{
    public class RegistrationAuthoritySummary : AuthoritySummary
    {
        public Guid CertificationAuthorityId { get; set; }
    }
}
