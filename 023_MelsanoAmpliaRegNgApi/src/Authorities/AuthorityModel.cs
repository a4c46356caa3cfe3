/*
 * Full view of an authority, adding to the base subscription model the Cnpj, process number, six
 * links, legal representative, coordinator, device audit flag and logo file.
 */
using Melsano.AmpliaRegNg.Api.LegalRepresentant;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Authorities
{
    public class AuthorityModel : BaseSubscriptionModel
    {
        public string Cnpj { get; set; }

        public string ProcessNumber { get; set; }

        public string CertificateRenewalLink { get; set; }

        public string OnlineEmissionLink { get; set; }

        public string RevocationLink { get; set; }

        public string RepositoryLink { get; set; }

        public string SiteLink { get; set; }

        public string CloudEmissionLink { get; set; }

        public LegalRepresentantModel LegalRepresentant { get; set; }

        /// <summary>
        /// Requests carry the coordinator as a UserContactRequest, while this model holds it as a
        /// display model.
        /// </summary>
        public UserContactDisplayModel Coordinator { get; set; }

        public bool DeviceAuditEnabled { get; set; }

        public FileModel Logo { get; set; }
    }
}
