namespace Melsano.AmpliaRegNg.Site.Configuration;

public class PortalTransparenciaConfig
{
    // Chave de API do portal da transparência
    public string ApiKey { get; set; }

    // Endpoint da API (apenas para testes, nao usado em produção)
    public string Endpoint { get; set; } = "https://api.portaldatransparencia.gov.br/";

    // Habilita consulta da base de PEP do Portal da Transparência
    public bool PepQueryEnabled { get; set; } = true;

    // Timeout de conexão (em segundos) 
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);

    // Timeout de conexão (em segundos) 
    public double TimeoutSeconds
    {
        // A value of 2.5 gives 00:00:02.5.
        get => Timeout.TotalSeconds;
        set => Timeout = TimeSpan.FromSeconds(value);
    }

    /// <summary>
    /// PepQueryEnabled defaults to true, so setting ApiKey alone is enough to enable the query.
    /// </summary>
    public bool IsPepQueryConfigured()
    {
        return PepQueryEnabled && !String.IsNullOrEmpty(ApiKey) && !String.IsNullOrEmpty(Endpoint);
    }
}
