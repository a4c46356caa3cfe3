using Melsano.Commons.SmsSender;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// Opções de configuração do Serviço de Mensagens Curtas da ALLADEX.
/// </summary>
public class AlladexSmsServiceOptions
{
    /// <summary>
    /// Endpoint do serviço web.
    /// Deve ser a URL completa do serviço, incluindo o nome da rota.
    /// </summary>
    public string Endpoint { get; set; } = "http://sms-gateway.example:4433/sms/ws_comm.asmx";

    /// <summary>
    /// Remetente utilizado pelo serviço
    /// </summary>
    public string Origin { get; set; } = "ALLADEX EC";
}

/// <summary>
/// Builds one SMS provider per configured name, each with its own named HttpClient.
/// </summary>
public class AlladexSmsServiceProviderFactory : ISmsSenderProviderFactory<AlladexSmsServiceOptions>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILoggerFactory loggerFactory;
    private readonly IOptions<GeneralConfig> generalConfig;

    public AlladexSmsServiceProviderFactory(IHttpClientFactory httpClientFactory, ILoggerFactory loggerFactory, IOptions<GeneralConfig> generalConfig)
    {
        this.httpClientFactory = httpClientFactory;
        this.loggerFactory = loggerFactory;
        this.generalConfig = generalConfig;
    }

    /// <inheritdoc />
    public ISmsSenderProvider CreateProvider(string name, AlladexSmsServiceOptions options)
    {
        // The named client is "Melsano.Commons.SmsSender:" followed by the provider name, and any
        // HttpClient configuration for that provider must use that same name. The sensitive-data
        // logging flag is read each time a provider is created.
        return new AlladexSmsServiceProvider(options, httpClientFactory.CreateClient($"Melsano.Commons.SmsSender:{name}"), loggerFactory.CreateLogger<AlladexSmsServiceProvider>(), generalConfig.Value.EnableSensitiveDataLogging);
    }
}
