/*
 * Extended prepare-issuing result that adds subject, organization and authority names and
 * identifiers, an IsOrganizational flag and the holder's Adss registration snapshot.
 */
using Melsano.AmpliaRegNg.Api.Orders.Adss;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class PrepareCertificateIssuingResponse2 : PrepareCertificateIssuingResponse
    {
        public string SubjectName { get; set; }
        public string SubjectIdentifier { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationIdentifier { get; set; }
        public string AuthorityName { get; set; }
        public string AuthorityCnpj { get; set; }
        public bool IsOrganizational { get; set; }
        public AdssUserRegistrationModel AdssUserRegistration { get; set; }
    }
}
