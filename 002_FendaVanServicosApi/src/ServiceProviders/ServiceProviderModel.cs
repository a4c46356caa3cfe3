/*
 * Service provider with an ID, a name, a Cns value, an address and a flag saying whether it is
 * ready.
 */
using System;

namespace FendaVan.Servicos.Api.ServiceProviders
{
    public class ServiceProviderModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Cns { get; set; }
        public AddressData Address { get; set; }
        public bool IsReady { get; set; }
    }
}
