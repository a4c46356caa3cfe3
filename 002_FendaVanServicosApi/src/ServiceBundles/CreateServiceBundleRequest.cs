/*
 * Requests a bundle holding a given number of services of one product type.
 */
using FendaVan.Servicos.Api.NotaryServices;

namespace FendaVan.Servicos.Api.ServiceBundles
{
    public class CreateServiceBundleRequest
    {
        public int ServiceCount { get; set; }
        public ProductTypes ProductType { get; set; }
    }
}
