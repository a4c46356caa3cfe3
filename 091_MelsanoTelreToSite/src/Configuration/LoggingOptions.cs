using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Configures logging.
/// </summary>
public class LoggingOptions
{
    /// <summary>
    /// Gets or sets the request headers to log.
    /// </summary>
    public List<string> RequestHeaders { get; set; }
}

/// <summary>
/// Configures the logging options.
/// </summary>
public class LoggingOptionsConfigurator : IConfigureOptions<LoggingOptions>
{
    /// <summary>
    /// Its value is read only when Configure runs, not in the constructor.
    /// </summary>
    readonly IOptions<AppGeneralConfig> _appConfig;

    /// <summary>
    /// Initializes a new instance of the <see cref="LoggingOptionsConfigurator"/> class.
    /// </summary>
    /// <param name="appConfig">The app configuration.</param>
    public LoggingOptionsConfigurator(IOptions<AppGeneralConfig> appConfig)
    {
        _appConfig = appConfig;
    }

    /// <summary>
    /// Configures the specified options.
    /// </summary>
    /// <param name="options">The options to be configured.</param>
    public void Configure(LoggingOptions options)
    {
        // Trimming happens before empty entries are removed, so " A, ,B " gives ["A", "B"]. A null
        // or empty setting gives an empty list, never null.
        options.RequestHeaders = string.IsNullOrEmpty(_appConfig.Value.LogRequestHeaders) ?
            [] :
            [.. _appConfig.Value.LogRequestHeaders.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)];
    }
}
