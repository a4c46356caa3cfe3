/*
 * Carries the parts of a postal address as plain strings, with no validation or formatting
 * applied.
 */
namespace CyvoNex.Cadastro.Api
{
    public class AddressData
    {
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
    }
}
