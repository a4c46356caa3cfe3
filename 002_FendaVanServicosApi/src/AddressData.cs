/*
 * Postal address data: UF is a States enum value, while every other part, Cep and Numero included,
 * is free text.
 */
namespace FendaVan.Servicos.Api
{
    public class AddressData
    {
        public string Logradouro { get; set; }

        public string Numero { get; set; }

        public string Complemento { get; set; }

        public string Bairro { get; set; }

        public string Cidade { get; set; }

        public States UF { get; set; }

        public string Cep { get; set; }
    }
}
