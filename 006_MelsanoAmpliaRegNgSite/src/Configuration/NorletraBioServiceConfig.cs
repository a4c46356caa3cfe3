/*
 * Agent biometrics switch and endpoint; the switch also adds script sources to the default header
 * policy.
 */
namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class NorletraBioServiceConfig
    {
        public bool AgentBiometricsEnabled { get; set; }
        public string AgentBiometricsEndpoint { get; set; }
    }

}
