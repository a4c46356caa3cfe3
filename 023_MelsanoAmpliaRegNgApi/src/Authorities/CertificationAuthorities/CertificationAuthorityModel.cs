/*
 * Extends AuthorityModel with an optional AmpliaCaId and the AllowConfirmationSegregation flag.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Api.Authorities.CertificationAuthorities
{
    public class CertificationAuthorityModel : AuthorityModel
    {
        public Guid? AmpliaCaId { get; set; }

        public bool AllowConfirmationSegregation { get; set; }
    }
}
