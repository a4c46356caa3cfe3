/*
 * Person with plain-text address, city and state for the escort.
 */
namespace FendaVan.Servicos.Api.TravelPermits
{
    public class Escort : Person
    {
        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }
    }
}
