/*
 * Paraguay holder values: identification, names, organization name and unit, application, title
 * and RUC. IdentificationType is non-nullable and so always has a value, while Gender is nullable.
 */
namespace Melsano.AmpliaRegNg.Api.Holders
{
    public class ParaguayHolderParameters
    {
        public string Identification { get; set; }
        public ParaguayDocumentTypes IdentificationType { get; set; }
        public string GivenNames { get; set; }
        public string Surnames { get; set; }
        public string OrganizationName { get; set; }
        public string OrganizationUnit { get; set; }
        public string Application { get; set; }
        public string OrganizationTitle { get; set; }
        public string OrganizationRuc { get; set; }
        public ParaguayGenderTypes? Gender { get; set; }
    }
}
