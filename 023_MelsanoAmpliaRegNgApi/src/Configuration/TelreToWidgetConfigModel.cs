/*
 * Widget settings in which timeout seconds and log level may both be left null.
 */
namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class TelreToWidgetConfigModel
    {
        public int? TimeoutInSeconds { get; set; }

        public int? LogLevel { get; set; }
    }
}
