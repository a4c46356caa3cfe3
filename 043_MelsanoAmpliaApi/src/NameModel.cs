using System.Collections.Generic;

namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Distinguished name as returned by the API: the usual attributes, the EV jurisdiction
    /// attributes, every value by OID and the DN as text. Absent attributes are null.
    /// </summary>
    public class NameModel
    {
        public string CommonName { get; set; }
        public string Country { get; set; }
        public string DNQualifier { get; set; }
        public string EmailAddress { get; set; }
        public string GenerationQualifier { get; set; }
        public string GivenName { get; set; }
        public string Initials { get; set; }
        public string Locality { get; set; }
        public string StreetAddress { get; set; }
        public string PostalCode { get; set; }
        public string Organization { get; set; }
        public string OrganizationIdentifier { get; set; }
        public string OrganizationUnit { get; set; }
        public List<string> OrganizationalUnits { get; set; }
        public string BusinessCategory { get; set; }
        public string Pseudonym { get; set; }
        public string SerialNumber { get; set; }
        public string StateName { get; set; }
        public string Surname { get; set; }
        public string Title { get; set; }
        public string EVCountry { get; set; }
        public string EVStateName { get; set; }
        public string EVLocality { get; set; }
        public Dictionary<string, List<string>> AllValues { get; set; }
        public string DNString { get; set; }
    }
}
