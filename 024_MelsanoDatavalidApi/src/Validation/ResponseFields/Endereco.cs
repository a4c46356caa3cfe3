namespace Melsano.Datavalid.Api.Validation.ResponseFields
{
    /// <summary>
    /// Address result. Text parts carry both an exact flag and a similarity from 0 to 1. CEP and UF
    /// carry only the flag. Which members are filled depends on the billing option.
    /// </summary>
    public class Endereco
    {
        /// <summary>
        /// Logradouro
        /// </summary>
        public bool? Logradouro { get; set; }
        /// <summary>
        /// Complemento
        /// </summary>
        public bool? Complemento { get; set; }
        /// <summary>
        /// Numero
        /// </summary>
        public bool? Numero { get; set; }
        /// <summary>
        /// Bairro
        /// </summary>
        public bool? Bairro { get; set; }
        /// <summary>
        /// Cep
        /// </summary>
        public bool? Cep { get; set; }
        /// <summary>
        /// Municipio
        /// </summary>
        public bool? Municipio { get; set; }
        /// <summary>
        /// Uf
        /// </summary>
        public bool? Uf { get; set; }
        /// <summary>
        /// LogradouroSimilaridade
        /// </summary>
        public float? LogradouroSimilaridade { get; set; }
        /// <summary>
        /// ComplementoSimilaridade
        /// </summary>
        public float? ComplementoSimilaridade { get; set; }
        /// <summary>
        /// NumeroSimilaridade
        /// </summary>
        public float? NumeroSimilaridade { get; set; }
        /// <summary>
        /// BairroSimilaridade
        /// </summary>
        public float? BairroSimilaridade { get; set; }
        /// <summary>
        /// MunicipioSimilaridade
        /// </summary>
        public float? MunicipioSimilaridade { get; set; }
    }
}
