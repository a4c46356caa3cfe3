using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Signature;

namespace Melsano.Signer.Api.TrustServiceProviders
{
    /// <summary>
    /// Request para assinatura de documento com Trust Service Provider (TSP)
    /// </summary>
    public class TrustServiceProviderSignRequest : BaseTrustServiceProviderSignRequest
    {
        /// <summary>
        /// Código de autorização do cidadão obtido na página de consentimento de uso de seus dados junto a TSP.
        /// </summary>
        [Required]
        public string Code { get; set; }

        /// <summary>
        /// Parâmetro "state" obtido através do método de "parâmetros de connexão".
        /// </summary>
        [Required]
        public string State { get; set; }

        /// <summary>
        /// Determina se a sessão e seus tokens deverão expirar depois de usar no momento da assinatura.
        /// <para>True: Os tokens serão reutilizados em chamadas subsequentes, através do SessionId.</para>
        /// <para>False: Os tokens serão expirados no momento da assinatura do documento.</para>
        /// </summary>
        public bool? KeepSessionActive { get; set; }


    }


    /// <summary>
    /// Request para assinatura de documento com Trust Service Provider (TSP) com "sessão" ativa, que utiliza apenas os tokens gerados na chamada de "parâmetros de conexão" para realizar a assinatura do documento.
    /// </summary>
    public class TrustServiceProviderSessionSignRequest : BaseTrustServiceProviderSignRequest
    {
        /// <summary>
        /// Identificador da sessão sobre a qual será realizar o processo de assinatura
        /// </summary>
        [Required]
        public string Session { get; set; }

    }

    /// <summary>
    /// Sign request that reuses an active session, identified either by SessionId or by SessionKey.
    /// </summary>
    public class TrustServiceProviderActiveSessionSignRequest : BaseTrustServiceProviderSignRequest
    {
        /// <summary>
        /// Obrigatória caso a sessão tenha sido salva durante o processo de retorno do TSP.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// Obrigatória caso a sessão tenha sido salva durante a geração dos parametros de conexão, e NÃO tenha sido salva durante o processo de retorno do TSP
        /// </summary>
        public string SessionKey { get; set; }

    }

}
