/*
 * Display labels as five free-text strings: company identifier, legal name, brand name, user
 * identifier and holder identifier.
 */
namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class Labels
    {
        public string CompanyIdentifier { get; set; }

        public string CompanyLegalName { get; set; }

        public string CompanyBrandName { get; set; }

        public string UserIdentifier { get; set; }

        public string HolderIdentifier { get; set; }
    }
}
