using System.Collections.Generic;

namespace Melsano.AmpliaReg.Api.Order
{
    /// <summary>
    /// Resposta com os links para as imagens das impressões digitais e a versão das impressões utilizadas
    /// </summary>
    public class OrderFingerprintImageLinksResponse
    {
        /// <summary>
        /// Versão das impressões digitais que são apresentadas
        /// Para baixar uma outra versão utilizar o parâmetro version na query string
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// Informações com os links
        /// </summary>
        public List<FingerprintImageLinkModel> Links { get; set; }
    }
}
