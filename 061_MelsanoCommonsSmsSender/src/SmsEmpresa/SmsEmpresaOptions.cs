namespace Melsano.Commons.SmsSender.SmsEmpresa;

/// <summary>
/// Per-service settings; Endpoint and ChaveKey are passed as they stand to each provider created.
/// </summary>
public class SmsEmpresaOptions
{
    /// <summary>
    /// https://api-v2.smsempresa.com.br/v1/send
    /// </summary>
    public string Endpoint { get; set; }

    /// <summary>
    /// Normalmente uma guid (ex. 827ccb0e-dce0-12sa-sac1-6452d97e7cc0) é uma chave
    /// gerada com o CNPJ.
    /// </summary>
    public string ChaveKey { get; set; }
}
