using System.Collections.Generic;

namespace Melsano.Signer.Api.TrustServiceProviders
{
    /// <summary>
    /// Contém informações sobre uma sessão de um usuário dentro do TSP selecionado
    /// </summary>
    public class TspSessionModel
    {

        /// <summary>
        /// Id da sessão gerada.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Coleção dos provedores TSP , usados para autenticação e assinatura do documento , utilizando o provedor que desejar
        /// </summary>
        public List<TrustServiceAuthParametersModel> Services { get; set; }
    }

    /// <summary>
    /// Contém informações de autenticação de um Provedor de TSP
    /// </summary>
    public class TrustServiceAuthParametersModel
    {

        /// <summary>
        /// Informações do provedor
        /// </summary>
        public TrustServiceInfoModel ServiceInfo { get; set; }

        /// <summary>
        /// Url de consent para autenticar os dados do cidadão junto ao provedor TSP
        /// </summary>
        public string AuthUrl { get; set; }
    }

    /// <summary>
    /// Description of a TSP service: its name, provider, info endpoint and badge image.
    /// </summary>
    public class TrustServiceInfoModel
    {
        /// <summary>
        /// Nome do serviço TSP
        /// </summary>      
        public string ServiceName { get; set; }

        /// <summary>
        /// Descrição do provedor TSP
        /// </summary>
        public string Provider { get; set; }

        /// <summary>
        /// Endpoint de informações sobre o provedor
        /// O certificado obtido na URI de endpoint deve ter sido emitido por uma Autoridade Certificadora (AC) que pertence a Infraestrutura de Chaves Públicas Brasileira(ICP-Brasil).
        /// </summary>
        public string Endpoint { get; set; }

        /// <summary>
        /// Endereço da imagem que representa a marca do provedor
        /// </summary>
        public string BadgeUrl { get; set; }
    }
}
