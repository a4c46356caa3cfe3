namespace Melsano.Datavalid.Api.Validation.RequestFields
{
    /// <summary>
    /// Address as text. CEP is a string so a leading zero is kept. Uf is the only typed field.
    /// </summary>
    public class Endereco
    {
        /// <summary>
        /// Logradouro
        /// </summary>
        public string Logradouro { get; set; }
        /// <summary>
        /// Número
        /// </summary>
        public string Numero { get; set; }
        /// <summary>
        /// Complemento
        /// </summary>
        public string Complemento { get; set; }
        /// <summary>
        /// Bairro
        /// </summary>
        public string Bairro { get; set; }
        /// <summary>
        /// CEP
        /// </summary>
        public string Cep { get; set; }
        /// <summary>
        /// Município
        /// </summary>
        public string Municipio { get; set; }
        /// <summary>
        /// Estado
        /// </summary>
        public Uf? Uf { get; set; }
    }
}
