/*
 * Disables the header policy set registered under the empty name, which the options framework uses
 * as its default name, and leaves every named set as it was configured.
 */
using Melsano.Commons.SecurityHeaders.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Configuration
{
    public class AppHeaderPolicySetConfigurator : IConfigureOptions<HeaderPolicySetOptions>, IConfigureNamedOptions<HeaderPolicySetOptions>
    {
        public void Configure(HeaderPolicySetOptions options)
        {
            Configure("", options);
        }

        public void Configure(string policySetName, HeaderPolicySetOptions options)
        {
            if (policySetName == "")
            {
                options.Enabled = false;
            }
        }
    }
}
