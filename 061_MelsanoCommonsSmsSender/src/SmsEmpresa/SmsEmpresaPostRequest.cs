using Newtonsoft.Json;

namespace Melsano.Commons.SmsSender.SmsEmpresa;

/// <summary>
/// https://painel.smsempresa.com.br/integradores/api
/// </summary>
internal class SmsEmpresaPostRequest
{
    /// <summary>
    /// API Key criada e exibida quando se cadastra uma nova API
    /// </summary>
    public string Key { get; set; }

    /// <summary>
    /// Número para envio da mensagem
    /// </summary>
    public string Number { get; set; }

    /// <summary>
    /// Mensagem a ser enviada
    /// </summary>
    [JsonProperty("msg")]
    public string Message { get; set; }

    /// <summary>
    /// Tipo de API 
    /// 9 - Envio Rápido 
    /// 12 - Liberação/Recovery
    /// </summary>
    public string Type { get; set; } = "9";

    /// <summary>
    /// JSON
    /// </summary>
    public string Out { get; set; } = "json";
}
