/*
 * Adds the issuer-token authentication scheme to an AuthenticationBuilder, passing null as its
 * argument, and returns the builder for chaining.
 */
using Melsano.AmpliaRegNg.Site.Authentication;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AppAuthenticationStartup
    {
        public static AuthenticationBuilder AddAppAuthentication(this AuthenticationBuilder builder)
        {
            builder.AddIssuerToken(null);
            return builder;
        }
    }
}
