/*
 * Registers the audit client with a service collection. It sets up options, adds a typed
 * HttpClient for IAuditService with AuditHttpMessageHandler as the primary handler, and adds a
 * default time provider. The returned builder only exposes the collection, so further setup, such
 * as binding options from a configuration section, can be chained onto it.
 */
using System;
using System.Net.Http;
using Melsano.Abstractions;
using Melsano.Audit.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

// ReSharper disable once CheckNamespace
namespace Microsoft.Extensions.DependencyInjection
{
    public static class AuditServiceCollectionExtensions
    {
        public static IAuditIntegrationBuilder AddAudit(this IServiceCollection services, Action<AuditOptions> setupAction = null)
        {
            if (setupAction != null)
                services.Configure(setupAction);

            // Registered so that ConfigurePrimaryHttpMessageHandler can resolve the handler from
            // the container.
            services.AddTransient<AuditHttpMessageHandler>();
            
            services.AddHttpClient<IAuditService, AuditService>()
                .ConfigurePrimaryHttpMessageHandler<AuditHttpMessageHandler>();

            // TryAdd keeps any ITimeProvider that was registered earlier.
            services.TryAddSingleton<ITimeProvider, SystemTimeProvider>();

            return new AuditIntegrationBuilder(services);
        }
    }
    
    internal class AuditIntegrationBuilder : IAuditIntegrationBuilder
    {
        public IServiceCollection Services { get; }

        public AuditIntegrationBuilder(IServiceCollection services)
        {
            this.Services = services;
        }
    }
    
    public static class AuditIntegrationBuilderExtensions
    {
        public static IAuditIntegrationBuilder Configure(this IAuditIntegrationBuilder builder, IConfigurationSection configuration)
        {
            // Binds the section onto AuditOptions. It can be combined with setupAction, and the
            // configurations run in the order they were registered.
            builder.Services.Configure<AuditOptions>(configuration);

            return builder;
        }
    }
    
    public interface IAuditIntegrationBuilder
    {
        IServiceCollection Services { get; }
    }
}
