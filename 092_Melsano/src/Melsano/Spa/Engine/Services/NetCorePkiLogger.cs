using Melsano.Pki;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Sends the PKI SDK's log (PkiConfig.Logger) to the application's logging, under the category "Melsano.Pki".
/// </summary>
public class NetCorePkiLogger : Melsano.Pki.ILogger
{
    private readonly Microsoft.Extensions.Logging.ILogger logger;

    public NetCorePkiLogger(ILoggerFactory loggerFactory)
    {
        logger = loggerFactory.CreateLogger("Melsano.Pki");
    }

    public void Log(LogLevels level, string message, string source)
    {
        var netLevel = level switch
        {
            LogLevels.Trace => LogLevel.Trace,
            LogLevels.Info => LogLevel.Information,
            LogLevels.Warning => LogLevel.Warning,
            _ => LogLevel.Error,
        };
        logger.Log(netLevel, "{Source}: {Message}", source, message);
    }

    public void Flush()
    {
    }
}
