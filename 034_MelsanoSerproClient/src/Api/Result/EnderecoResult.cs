/*
 * Nullable per-field flags for an address. Logradouro, Complemento, Numero, Bairro and Municipio
 * each have a nullable float beside them; Cep and Uf do not.
 */
using Melsano.SerproClient.Api.Validation;

namespace Melsano.SerproClient.Api.Result
{
    public class EnderecoResult
    {
        public bool? Logradouro { get; set; }
        public float? LogradouroSimilaridade { get; set; }
        public bool? Complemento { get; set; }
        public float? ComplementoSimilaridade { get; set; }
        public bool? Numero { get; set; }
        public float? NumeroSimilaridade { get; set; }
        public bool? Bairro { get; set; }
        public float? BairroSimilaridade { get; set; }
        public bool? Cep { get; set; }
        public bool? Municipio { get; set; }
        public float? MunicipioSimilaridade { get; set; }
        public bool? Uf { get; set; }
    }
}
