namespace Melsano.Commons.SmsSender.SmsEmpresa;

/// <summary>
/// https://painel.smsempresa.com.br/integradores/api
/// </summary>
internal class SmsEmpresaPostReponse
{
    /// <summary>
    /// Situação do resultado da requisição [ok/error]
    /// </summary>
    public string Situacao { get; set; }

    /// <summary>
    /// DU01 - Chave Inválida 
    /// DU02 - Mensagem Vazia ou Texto excedido 150 caracteres – A
    /// mensagem foi truncada em 150 caracteres e enviada
    /// DU03 - Mensagem em Branco 
    /// DU04 - Erro Interno na plataforma - Contatar suporte e tentar novamente 
    /// DU05 - Número Inválido ou Fora do padrão permitido 
    /// DU06 - Erro ao enviar mensagem contatar o suporte
    /// </summary>
    public string Codigo { get; set; }

    /// <summary>
    /// Identificação da mensagem na plataforma
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// Erro localizado na plataforma
    /// </summary>
    public string Descricao { get; set; }
}
