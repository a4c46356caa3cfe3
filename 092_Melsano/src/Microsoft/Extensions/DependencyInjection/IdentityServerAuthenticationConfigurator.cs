// IdentityServer4.AccessTokenValidation is not served: its options are the JwtBearer ones here (ApiName is the
// audience; the API secret serves only reference-token introspection, which OAuth2InstrospectionConfigurator sets).
using IdentityServerAuthenticationOptions = Microsoft.AspNetCore.Authentication.JwtBearer.JwtBearerOptions;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public class IdentityServerAuthenticationConfigurator : IConfigureNamedOptions<IdentityServerAuthenticationOptions>
    {
        private readonly IOptions<OidcConfig> oidcConfigAccessor;

        public IdentityServerAuthenticationConfigurator(
            IOptions<OidcConfig> oidcConfigAccessor)
        {
            this.oidcConfigAccessor = oidcConfigAccessor;
        }

        public void Configure(IdentityServerAuthenticationOptions options)
        {
            // Reading Value each time picks up the bound config when options are built.
            var oidcConfig = oidcConfigAccessor.Value;
            options.Authority = oidcConfig.Authority;
            options.Audience = oidcConfig.ApiName;
            options.RequireHttpsMetadata = oidcConfig.RequireHttps;
        }

        /// <summary>
        /// Every named instance, whatever its scheme name, gets the same settings from the single
        /// OidcConfig, so all bearer schemes share one issuer and API name.
        /// </summary>
        public void Configure(string name, IdentityServerAuthenticationOptions options)
        {
            Configure(options);
        }
    }
}
