/*
 * Fills in the content security policy for the browser SDK header policy set and leaves every
 * other named set unchanged.
 */
using Melsano.Commons.SecurityHeaders.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.FaceTec.Engine.Services
{
    public class FaceTecHeaderPolicySetConfigurator : IConfigureNamedOptions<HeaderPolicySetOptions>
    {
        public void Configure(string name, HeaderPolicySetOptions options)
        {
            // Named option configurators are invoked for every name, so any other set returns here
            // untouched.
            if (name != EngineConstants.HeaderPolicySets.FaceTecBrowserSDK) return;

            options.Csp.DefaultSrc.None();
            options.Csp.ObjectSrc.None();
            options.Csp
                .ScriptSrc.Self().UnsafeEval();
            options.Csp
                .ScriptSrcElem.Self();
            options.Csp.ConnectSrc.Self();
            options.Csp
                .ImgSrc.Self().Data();
            options.Csp.StyleSrc.Self().UnsafeInline();
            options.Csp.FontSrc.None();
            options.Csp
                .MediaSrc.Self().Data();
        }

        /// <summary>
        /// The unnamed form does nothing, so only the named set gets these rules.
        /// </summary>
        public void Configure(HeaderPolicySetOptions options) { }
    }
}
