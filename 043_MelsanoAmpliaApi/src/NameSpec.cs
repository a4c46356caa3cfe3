/*
 * Flat description of a certificate name. It has one string per name attribute, lists for
 * organizational units and domain components, and a NameTypeStrategies value.
 */
using System.Collections.Generic;

using Melsano.Spa.Api;

namespace Melsano.Amplia.Api
{
    public class NameSpec
    {
        /// <summary>
        /// This property is not nullable, so an unset strategy reads as the enum's default member;
        /// in NameSpec2 it is nullable instead.
        /// </summary>
        public NameTypeStrategies TypeStrategy { get; set; }

        public string UnstructuredAddress { get; set; }
        public string EmailAddress { get; set; }
        public string Pseudonym { get; set; }
        public string DNQualifier { get; set; }
        public string GenerationQualifier { get; set; }
        public string Initials { get; set; }
        public string GivenName { get; set; }
        public string TelephoneNumber { get; set; }
        public string PostalCode { get; set; }
        public string UserId { get; set; }

        public string BusinessCategory { get; set; }
        /// <summary>
        /// Both lists stay null until assigned, and each can hold several organizational units or
        /// domain components.
        /// </summary>
        public List<string> OrganizationalUnits { get; set; }
        public string Organization { get; set; }
        public string StreetAddress { get; set; }
        public string StateName { get; set; }
        public string Locality { get; set; }
        public string Country { get; set; }
        public string SerialNumber { get; set; }
        public string Surname { get; set; }
        public string CommonName { get; set; }
        public string Title { get; set; }
        public List<string> DomainComponents { get; set; }
    }
}
