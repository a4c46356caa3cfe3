namespace Melsano.Datavalid.Api.Validation.V5.ResponseFields
{
    /// <summary>
    /// Result for one fingerprint, identified by Posicao. Similaridade runs from 0 to 1.
    /// Probabilidade is free text here, not the Probabilidade enum, so compare it as a string.
    /// </summary>
    public class BiometryDigitalResultV5
    {
        /// <summary>
        /// Códigos retornados para cada validação digital. Segue o protocolo de informação da NSEC.
        /// </summary>
        public string CodigoRetorno { get; set; }

        /// <summary>
        /// true se a biometria retornou validação; false se a biometria retornou não validado; null se a consulta a biometria não foi solicitada.
        /// </summary>
        public bool? Disponivel { get; set; }

        /// <summary>
        /// Posição da digital biométrica.
        /// </summary>
        public PosicaoV5? Posicao { get; set; }

        /// <summary>
        /// Informa a probabilidade da digital questionada com a digital confirmada em representação textual (Possíveis valores: ALTÍSSIMA… MÉDIA….. BAIXÍSSIMA).
        /// </summary>
        public string Probabilidade { get; set; }

        /// <summary>
        /// Informa a similaridade da digital questionada com a digital confirmada em representação percentual. Esse valor varia de 0 a 1 e quanto maior, mais similar é as imagens das heterodatiloscopias.
        /// </summary>
        public float? Similaridade { get; set; }

        /// <summary>
        /// Campo destinado a mensagens/observações associadas ao processamento da biometria.
        /// </summary>
        public string Observacao { get; set; }
    }
}
