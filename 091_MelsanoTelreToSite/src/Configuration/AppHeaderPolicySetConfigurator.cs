/*
 * Sets up named header policy sets through the options system. The unnamed default set is switched
 * off, and the set named FaceTecBrowserSdk gets a deny-by-default Content-Security-Policy that
 * opens only the sources it lists. Any other name passes through unchanged.
 */
using Melsano.Commons.SecurityHeaders.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

public class AppHeaderPolicySetConfigurator :
    IConfigureNamedOptions<HeaderPolicySetOptions>,
    IConfigureOptions<HeaderPolicySetOptions>
{
    public void Configure(HeaderPolicySetOptions options)
    {
        // Unnamed option requests use the empty name, so both overloads share one switch.
        Configure("", options);
    }

    public void Configure(string? policySetName, HeaderPolicySetOptions options)
    {
        switch (policySetName)
        {
            case "":
                options.Enabled = false;
                break;
            case "FaceTecBrowserSdk":
                configureFaceTecBrowserSdk(options);
                break;
        }
    }

    private void configureFaceTecBrowserSdk(HeaderPolicySetOptions options)
    {
        // Sources not allowed by a more specific directive below stay blocked, and fonts and
        // plugins are refused outright.
        options.Csp.DefaultSrc.None();
        options.Csp.ObjectSrc.None();
        options.Csp.ScriptSrc.Self().UnsafeEval();
        options.Csp.ScriptSrcElem.Self();
        options.Csp.ConnectSrc.Self();
        options.Csp.ImgSrc.Self().Data();
        options.Csp.StyleSrc.Self().UnsafeInline();
        options.Csp.FontSrc.None();
        options.Csp.MediaSrc.Self().Data();
    }
}
