/*
 * Data shapes for registration authorities. RegistrationAuthorityModel extends AuthorityModel with
 * its certification authority's id and name, a note and three confirmation flags.
 * RegistrationAuthorityInfoModel gathers the id, the name, a certification authority summary and a
 * legal representative.
 */
using Melsano.AmpliaRegNg.Api.LegalRepresentant;
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities
{
    public class RegistrationAuthorityModel : AuthorityModel
    {
        public Guid CertificationAuthorityId { get; set; }

        public string CertificationAuthorityName { get; set; }

        public string Note { get; set; }

        public bool AllowConfirmationAgents { get; set; }

        public bool AllowConfirmationHelp { get; set; }

        public bool ConfirmationAlwaysRequired { get; set; }
    }

    public class RegistrationAuthorityInfoModel
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public AuthoritySummary CertificationAuthority { get; set; }

        public LegalRepresentantModel LegalRepresentant { get; set; }
    }
}
