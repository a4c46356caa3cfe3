/*
 * Holds optional widget timeout and log level settings, both null unless set.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration;

public class TelreToWidgetConfig
{
    public int? TimeoutInSeconds { get; set; }
    public int? LogLevel { get; set; }
}
