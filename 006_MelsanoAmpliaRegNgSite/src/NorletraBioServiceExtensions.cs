/*
 * Builds a Uri from the configured agent biometrics endpoint; an empty or relative string throws.
 */
using Melsano.AmpliaRegNg.Site.Configuration;
using System;

namespace Melsano.AmpliaRegNg.Site
{
    public static class NorletraBioServiceExtensions
    {
        public static Uri GetAgentBiometricsEndpointUri(this NorletraBioServiceConfig config) => new Uri(config.AgentBiometricsEndpoint);
    }
}
