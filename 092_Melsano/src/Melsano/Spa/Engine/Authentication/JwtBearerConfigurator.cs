using IdentityModel.AspNetCore.OAuth2Introspection;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace Melsano.Spa.Engine.Authentication;

/// <summary>
/// This configures only the scheme named "Bearer". Other names, or disabled OIDC, leave the options
/// untouched.
/// </summary>
public class JwtBearerConfigurator : IConfigureNamedOptions<JwtBearerOptions>
{
    private readonly IOptions<OidcConfig> oidcConfig;
    private readonly IServiceProvider serviceProvider;

    public JwtBearerConfigurator(IOptions<OidcConfig> oidcConfig, IServiceProvider serviceProvider)
    {
        this.oidcConfig = oidcConfig;
        this.serviceProvider = serviceProvider;
    }

    public void Configure(JwtBearerOptions options)
    {
        // The default name is never "Bearer", so this overload configures nothing.
        Configure(Options.DefaultName, options );
    }

    public void Configure(string? name, JwtBearerOptions options)
    {
        if (!oidcConfig.Value.Enabled)
        {
            return;
        }
        else 
        {   
            if (name == "Bearer") 
            {            
                options.Authority = oidcConfig.Value.Authority;
                options.Audience = oidcConfig.Value.ApiName;
                options.RequireHttpsMetadata = oidcConfig.Value.RequireHttps;
                // Both the "at+jwt" access-token type and plain "JWT" are accepted in the typ
                // header.
                options.TokenValidationParameters.ValidTypes = new[] { "at+jwt", "JWT" };

                // .net core tries to map claim types coming from JWTs to their respective constants
                // documentation: https://learn.microsoft.com/en-us/dotnet/api/system.identitymodel.tokens.jwt.jwtsecuritytokenhandler.mapinboundclaims?view=netframework-4.8
                options.MapInboundClaims = false; 

                if (!oidcConfig.Value.EnableMockAuthentication)
                {
                    // if a JWT token is presented but it is not a valid JWT token (i.e. it is a reference token), redirect the JWT authentication request to
                    // the "token-introspection" authentication scheme, which will validate the reference token
                    options.ForwardDefaultSelector = Selector.ForwardReferenceToken("introspection");
                } 
                else
                {
                    // for running local + mocking
                    string symmetricKeyAsBase64 = oidcConfig.Value.MockSigningTokenKey;
                    // The mock key must be valid Base64. Otherwise the options fail to build when
                    // the scheme is first used.
                    options.TokenValidationParameters.IssuerSigningKey = new SymmetricSecurityKey(Convert.FromBase64String(symmetricKeyAsBase64));
                }

                if (!string.IsNullOrEmpty(oidcConfig.Value.AuthorityBackchannelUrl))
                {
                    // ideally, the api hosted in k3s should be able to communicate directly with api nad sts available inside the kubernetes cluster
                    // however, JWT validation images need to be https, which is not possible to obtain inside the cluster
                    // as a workaround, we use a custom message handler that redirects all requests to the authority (https version) to the backchannel url (inner cluster access, which is http)
                    options.BackchannelHttpHandler = serviceProvider.GetRequiredService<JwtAuthorityRedirectingMessageHandler>();
                }
            }              
        }
            
    }
}


/// <summary>
/// Only the "introspection" scheme is configured. ApiName serves as the client ID, as it serves as
/// the audience for bearer tokens.
/// </summary>
public class OAuth2InstrospectionConfigurator : IConfigureNamedOptions<OAuth2IntrospectionOptions>
{
    private readonly IOptions<OidcConfig> oidcConfig;

    public OAuth2InstrospectionConfigurator(IOptions<OidcConfig> oidcConfig)
    {
        this.oidcConfig = oidcConfig;
    }

    public void Configure(OAuth2IntrospectionOptions options)
    {
        Configure(Options.DefaultName, options );
    }

    public void Configure(string? name, OAuth2IntrospectionOptions options)
    {
        if (!oidcConfig.Value.Enabled)
        {
            return;
        }
        else if (name == "introspection")
        {
            options.Authority = oidcConfig.Value.Authority;
            options.ClientId = oidcConfig.Value.ApiName;
            
            // A null or empty secret leaves ClientSecret unset.
            if (!string.IsNullOrEmpty(oidcConfig.Value.ApiSecret))
            {
                options.ClientSecret = oidcConfig.Value.ApiSecret;
            }            
        }
    }
}
