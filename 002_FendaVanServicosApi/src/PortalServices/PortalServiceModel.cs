using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.PortalServices
{
    /// <summary>
    /// Description of a service provided by a portal site
    /// </summary>
    public class PortalServiceModel
    {
        /// <summary>
        /// Service identifier
        /// </summary>
        public KnownPortalServices Service { get; set; }

        /// <summary>
        /// Name (in portuguese) of the service
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// URL of the service site
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// URL of the service's logo
        /// </summary>
        public string LogoUrl { get; set; }

        /// <summary>
        /// Private URL of the service
        /// </summary>
        public string PrivateUrl { get; set; }

        /// <summary>
        /// Does the service require a certificate?
        /// </summary>
        public bool CertificateRequired { get; set; }

        /// <summary>
        /// Short description (in portuguese) of the service
        /// </summary>
        public string Description { get; set; }
    }
}
