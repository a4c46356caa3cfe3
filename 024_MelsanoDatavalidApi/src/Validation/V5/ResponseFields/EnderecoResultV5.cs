namespace Melsano.Datavalid.Api.Validation.V5.ResponseFields
{
    /// <summary>
    /// Address result for the CNH. Text parts return a similarity from 0 to 1, e.g. 0.85 for a
    /// close street name. CEP and UF are codes, so they return only true or false. Each is filled
    /// only when the custom service option asks for it.
    /// </summary>
    public class EnderecoResultV5
    {
        /// <summary>
        /// Logradouro do endereço da CNH. (Opção solicitada por serviço customizado).
        /// </summary>
        public float? LogradouroSimilaridade { get; set; }
        /// <summary>
        /// Número do endereço. (Opção a ser solicitada conforme serviço customizado).
        /// </summary>
        public float? NumeroSimilaridade { get; set; }
        /// <summary>
        /// Complemento do endereço. (Opção a ser solicitada conforme serviço customizado).
        /// </summary>
        public float? ComplementoSimilaridade { get; set; }
        /// <summary>
        /// Nome do bairro do endereço. (Opção a ser solicitada conforme serviço customizado).
        /// </summary>
        public float? BairroSimilaridade { get; set; }
        /// <summary>
        /// CEP do endereço. (Opção a ser solicitada conforme serviço customizado).
        /// </summary>
        public bool? Cep { get; set; }
        /// <summary>
        /// Nome do município da localização do endereço. (Opção a ser solicitada conforme serviço customizado).
        /// </summary>
        public float? MunicipioSimilaridade { get; set; }
        /// <summary>
        /// UF do município da localização do endereço. (Opção a ser solicitada conforme serviço customizado).
        /// </summary>
        public bool? Uf { get; set; }
    }
}
