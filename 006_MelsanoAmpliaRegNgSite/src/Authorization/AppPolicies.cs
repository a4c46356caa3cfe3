using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.AmpliaRegNg.Site.Authorization;

public static class AppPolicies
{
    public const string HasIssuerSession = "HasIssuerSession";

    /// <summary>
    /// The site's own policies; the permission policies come from the engine.
    /// </summary>
    public static IServiceCollection AddAppAuthorization(this IServiceCollection services)
    {
        services.AddAuthorization(options =>
        {
            options.AddPolicy(HasIssuerSession, policy => policy.RequireClaim(AppClaimTypes.Order));
        });
        return services;
    }
}
