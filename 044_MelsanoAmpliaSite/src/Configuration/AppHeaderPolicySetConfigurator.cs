/*
 * Adds Google Fonts, Google Analytics and one extra image source to the content security policy of
 * the unnamed header policy set.
 */
namespace Melsano.Amplia.Site.Configuration;

using Melsano.Commons.SecurityHeaders.Configuration;
using Microsoft.Extensions.Options;

public class AppHeaderPolicySetConfigurator : IConfigureNamedOptions<HeaderPolicySetOptions>
{
    public void Configure(HeaderPolicySetOptions options) => Configure(string.Empty, options);

    public void Configure(string policySetName, HeaderPolicySetOptions options)
    {
        // Named policy sets are left unchanged.
        if (policySetName == string.Empty)
        {
            options.AddGoogleFonts();
            options.AddGoogleAnalytics();
            options.Csp.ImgSrc.From("https://www.gstatic.com/firebasejs/ui/2.0.0/images/auth/flags_sprite_2x.png");
        }
    }
}
