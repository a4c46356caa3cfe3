/*
 * Bundle shown as a notary service summary, plus its service count and product type.
 */
using FendaVan.Servicos.Api.NotaryServices;

namespace FendaVan.Servicos.Api.ServiceBundles
{
    public class ServiceBundleModel : NotaryServiceSummary
    {
        public int ServiceCount { get; set; }
        public ProductTypes ProductType { get; set; }
    }
}
