/*
 * Address input as plain strings. Sent through SerproUtil's settings, each null field is omitted
 * and property names are converted to snake or camel case.
 */
namespace Melsano.SerproClient.Api.Validation
{
    public class EnderecoValidation
    {
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Municipio { get; set; }
        public string Uf { get; set; }
    }
}
