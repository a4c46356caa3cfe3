/*
 * Client-side copy of a distinguished-name model, used for subject and issuer names on
 * certificates. Every component is an optional string, and any of them may be null when the model
 * leaves it out. The setters are public, so callers can change a component after construction
 * without affecting the source model.
 */
using Melsano.Amplia.Api;

namespace Melsano.Amplia.Client
{
    public class Name
    {
        public string Country { get; set; }
        public string Organization { get; set; }
        public string OrganizationIdentifier { get; set; }
        public string OrganizationUnit { get; set; }
        public string BusinessCategory { get; set; }
        public string DNQualifier { get; set; }
        public string StateName { get; set; }
        public string CommonName { get; set; }
        /// <summary>
        /// This is the name's serial-number attribute, kept as text. It is separate from the
        /// certificate's own serial number.
        /// </summary>
        public string SerialNumber { get; set; }
        public string Locality { get; set; }
        public string StreetAddress { get; set; }
        public string PostalCode { get; set; }
        public string Title { get; set; }
        public string Surname { get; set; }
        public string GivenName { get; set; }
        public string Initials { get; set; }
        public string Pseudonym { get; set; }
        public string GenerationQualifier { get; set; }
        /// <summary>
        /// Email carried as a name attribute, distinct from the certificate-level EmailAddress
        /// property.
        /// </summary>
        public string EmailAddress { get; set; }
        public string EVCountry { get; set; }
        public string EVStateName { get; set; }
        public string EVLocality { get; set; }

        /// <summary>
        /// Copies all 22 components one by one, with null values passing through unchanged. Each
        /// Name constructed in the shown code passes a model property straight in, with no null
        /// check before the fields are read.
        /// </summary>
        internal Name(NameModel model)
        {
            CommonName = model.CommonName;
            Country = model.Country;
            DNQualifier = model.DNQualifier;
            EmailAddress = model.EmailAddress;
            GenerationQualifier = model.GenerationQualifier;
            GivenName = model.GivenName;
            Initials = model.Initials;
            Locality = model.Locality;
            StreetAddress = model.StreetAddress;
            PostalCode = model.PostalCode;
            Organization = model.Organization;
            OrganizationIdentifier = model.OrganizationIdentifier;
            OrganizationUnit = model.OrganizationUnit;
            BusinessCategory = model.BusinessCategory;
            Pseudonym = model.Pseudonym;
            SerialNumber = model.SerialNumber;
            StateName = model.StateName;
            Surname = model.Surname;
            Title = model.Title;
            EVCountry = model.EVCountry;
            EVStateName = model.EVStateName;
            EVLocality = model.EVLocality;
        }
    }
}
