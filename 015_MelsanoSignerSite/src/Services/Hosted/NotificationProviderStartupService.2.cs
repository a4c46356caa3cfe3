/*
 * Registers notification provider entries once at host start by resolving
 * NotificationProviderEntryService in a fresh scope. Any failure is logged as a warning and
 * swallowed, so the host still starts.
 */
using Melsano.Signer.Site.Business;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hosted;

public class NotificationProviderStartupService : IHostedService
{
    private readonly IServiceScopeFactory scopeFactory;
    private readonly ILogger<NotificationProviderStartupService> logger;

    public NotificationProviderStartupService(IServiceScopeFactory scopeFactory, ILogger<NotificationProviderStartupService> logger)
    {
        this.scopeFactory = scopeFactory;
        this.logger = logger;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The scope is created for this one call and disposed once registration finishes,
            // together with the services resolved from it.
            using var scope = scopeFactory.CreateScope();
            var service = scope.ServiceProvider.GetRequiredService<NotificationProviderEntryService>();
            await service.EnsureProvidersRegisteredAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to register notification provider entries on startup; " +
                                   "providers will use defaults until next restart");
        }
    }

    /// <summary>
    /// Nothing is held that needs releasing on shutdown.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
