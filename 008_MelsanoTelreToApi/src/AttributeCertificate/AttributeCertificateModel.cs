/*
 * Carries an attribute certificate as plain data: how the holder is identified, who issued it, the
 * validity window and the certified attributes. Each CertifiedAttributeModel names its type, and
 * its Role property gives a role's name, alias and authorities.
 */
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Api.AttributeCertificate
{
    public class AttributeCertificateModel
    {
        public HolderTypes HolderType { get; set; }
        public string HolderCertificateSerialNumber { get; set; }
        public string HolderDisplayName { get; set; }
        public GeneralNameModel HolderName { get; set; }

        public string IssuerDisplayName { get; set; }
        public NameModel Issuer { get; set; }

        /// <summary>
        /// DateTimeOffset keeps each bound's offset, so the window's ends are unambiguous across
        /// time zones.
        /// </summary>
        public DateTimeOffset ValidityStart { get; set; }
        public DateTimeOffset ValidityEnd { get; set; }

        public List<CertifiedAttributeModel> Attributes { get; set; }
    }

    public class CertifiedAttributeModel
    {
        public CertifiedAttributeTypes Type { get; set; }

        /// <summary>
        /// Role is the only value CertifiedAttributeTypes defines, so this is the attribute's one
        /// payload property.
        /// </summary>
        public RoleAttributeModel Role { get; set; }
    }

    public class RoleAttributeModel
    {
        public List<GeneralNameModel> Authority { get; set; }
        public string Name { get; set; }
        public string Alias { get; set; }
    }
}
