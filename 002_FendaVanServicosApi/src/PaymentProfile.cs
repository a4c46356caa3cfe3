/*
 * Payment profile data: a name plus an AddressData postal address.
 */
namespace FendaVan.Servicos.Api
{
    public class PaymentProfile
    {
        public string Name { get; set; }
        public AddressData Address { get; set; }
    }
}
