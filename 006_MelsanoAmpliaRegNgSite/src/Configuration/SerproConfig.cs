using Microsoft.Extensions.Options;
using Melsano.SerproClient;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.AmpliaRegNg.Site.Configuration;

public class SerproConfig
{
    // Minimum threshold for datavalid certificate generation
    public double DatavalidMinSimilarity { get; set; } = 0.93;

    // Minimum similarity result on Serpro's match datavalid
    // Obs: If not informed, the MinConfirmationSimilarity will be used
    public double? DatavalidMinConfirmationSimilarity { get; set; }
}

public class SerproConfigurator : IConfigureOptions<SerproOptions>
{
    private readonly IOptions<GeneralConfig> generalConfig;

    public SerproConfigurator(IOptions<GeneralConfig> generalConfig)
    {
        this.generalConfig = generalConfig;
    }

    public void Configure(SerproOptions options)
    {
        // The general flag can only turn sensitive logging on, never turn off a Serpro-level true.
        options.EnableSensitiveDataLogging = options.EnableSensitiveDataLogging || generalConfig.Value.EnableSensitiveDataLogging;
    }
}
