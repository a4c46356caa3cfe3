using System.Collections.Generic;

namespace FendaVan.Servicos.Api.PortalServices
{
    /// <summary>
    /// Response to a <see cref="GetPortalServicesRequest"/>
    /// </summary>
    public class GetPortalServicesResponse
    {
        /// <summary>
        /// List of linked services
        /// </summary>
        public List<PortalServiceModel> Services { get; set; }
    }
}
