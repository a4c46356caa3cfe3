/*
 * A bool? match for each Endereco field sent, where null is a third state distinct from false.
 */
namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    public class Endereco
    {
        public bool? Logradouro { get; set; }
        public bool? Complemento { get; set; }
        public bool? Numero { get; set; }
        public bool? Bairro { get; set; }
        public bool? Cep { get; set; }
        public bool? Municipio { get; set; }
        public bool? Uf { get; set; }
        /// <summary>
        /// Similarities exist only for the five text parts; Cep and Uf have no float counterpart.
        /// </summary>
        public float? LogradouroSimilaridade {get; set; }
        public float? ComplementoSimilaridade { get; set; }
        public float? NumeroSimilaridade { get; set; }
        public float? BairroSimilaridade { get; set; }
        public float? MunicipioSimilaridade { get; set; }
    }
}
