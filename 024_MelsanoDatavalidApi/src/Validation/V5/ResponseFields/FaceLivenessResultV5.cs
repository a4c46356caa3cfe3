namespace Melsano.Datavalid.Api.Validation.V5.ResponseFields
{
    /// <summary>
    /// Face result. Vivacidade is nullable and holds the liveness verdict. Probabilidade is text
    /// such as ALTÍSSIMA and should be read together with Similaridade, which runs from 0 to 1.
    /// Disponivel is null when the face check was not requested.
    /// </summary>
    public class FaceLivenessResultV5
    {
        /// <summary>
        /// Códigos retornados para cada validação. Segue o protocolo de informação da empresa contratada pelo SERPRO para fornecimento de serviço de reconhecimento facial.
        /// </summary>
        public string CodigoRetorno { get; set; }

        /// <summary>
        /// Vivacidade: a vivacidade é um atributo da biometria que atesta se a captura da face foi de uma pessoa viva ou de uma face impressa, foto ou de tela.
        /// </summary>
        public VivacidadeV5? Vivacidade { get; set; }

        /// <summary>
        /// true se a biometria retornou validação; false se a biometria retornou não validado; null se a consulta a biometria não foi solicitada.
        /// </summary>
        public bool? Disponivel { get; set; }

        /// <summary>
        /// Informa a probabilidade da face questionada com a face confirmada em representação textual. (Possíveis valores: “ALTÍSSIMA...MÉDIA...BAIXÍSSIMA)
        /// Importante que a probabilidade retornada seja avaliada com a utilização do atributo similaridade para o teste de vivacidade.
        /// </summary>
        public string Probabilidade { get; set; }

        /// <summary>
        /// Informa a similaridade da face questionada com a face confirmada em representação percentual. Esse valor varia de 0 a 1 e quanto maior, mais similar é a imagem da pessoa capturada e analisada.
        /// </summary>
        public float? Similaridade { get; set; }
    }
}
