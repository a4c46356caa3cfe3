/*
 * Each part is a free string, Cep and Numero included, so nothing here checks the format; only Uf
 * is an enum, and it is nullable.
 */
namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    public class Endereco
    {
        public string Logradouro { get; set; }
        public string Numero { get; set; }
        public string Complemento { get; set; }
        public string Bairro { get; set; }
        public string Cep { get; set; }
        public string Municipio { get; set; }
        public Uf? Uf { get; set; }
    }
}
