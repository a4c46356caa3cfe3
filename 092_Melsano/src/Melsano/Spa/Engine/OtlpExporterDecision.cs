/*
 * Decides whether the OTLP exporter runs: options override first, then config flag, else whether
 * an endpoint is configured.
 */
namespace Melsano.Spa.Engine;

internal sealed record OtlpExporterDecision(bool EndpointConfigured, bool? OptionsOverride, bool? ConfigFlag)
{
    public bool Enabled
    {
        get
        {
            if (OptionsOverride != null)
            {
                return OptionsOverride.Value;
            }

            return ConfigFlag ?? EndpointConfigured;
        }
    }
}
