using Grant.Id.Client;
using Grant.Id.Client.AspNetCore;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class GrantIdServiceCollectionExtensions
    {
        public static void AddGrantId(this IServiceCollection services)
        {
            // Subscription
            services.AddSingleton<GrantIdSubscriptionAspNetCore>();
            services.AddSingleton<DisabledGrantIdSubscription>();
            // As a singleton, the flag is read once for the container's lifetime. The cast gives
            // both branches of the conditional one common type.
            services.AddSingleton<IGrantIdSubscription>(svcs => (svcs.GetRequiredService<IOptions<GrantIdOptions>>().Value.Enabled ? svcs.GetRequiredService<GrantIdSubscriptionAspNetCore>() : (IGrantIdSubscription)svcs.GetRequiredService<DisabledGrantIdSubscription>()));

            // User Service
            services.AddScoped<GrantIdUserService>();
            services.AddScoped<DisabledGrantIdUserService>();
            // The scoped factory runs once per scope, and only the chosen concrete type is
            // resolved, so the other one is never built in that scope.
            services.AddScoped<IGrantIdUserService>(svcs => (svcs.GetRequiredService<IOptions<GrantIdOptions>>().Value.Enabled ? svcs.GetRequiredService<GrantIdUserService>() : svcs.GetRequiredService<DisabledGrantIdUserService>()));

            // Configuration Service
            services.AddScoped<GrantIdConfigurationService>();
            services.AddScoped<DisabledGrantIdConfigurationService>();
            services.AddScoped<IGrantIdConfigurationService>(svcs => (svcs.GetRequiredService<IOptions<GrantIdOptions>>().Value.Enabled ? svcs.GetRequiredService<GrantIdConfigurationService>() : svcs.GetRequiredService<DisabledGrantIdConfigurationService>()));
        }
    }
}
