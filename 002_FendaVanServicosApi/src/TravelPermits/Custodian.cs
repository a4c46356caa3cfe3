/*
 * Person plus plain-text address, city, state and phone, and a CustodianTypes value.
 */
namespace FendaVan.Servicos.Api.TravelPermits
{
    public class Custodian : Person
    {
        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Phone { get; set; }

        public CustodianTypes Type { get; set; }
    }
}
