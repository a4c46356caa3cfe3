/*
 * Hosted service that runs at application start. It opens a DI scope to resolve
 * NotificationProviderEntryService and awaits its provider registration, logging any failure as a
 * warning instead of stopping the host.
 */
using Melsano.Signer.Site.Business;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services;

public class NotificationProviderStartupService : IHostedService
{
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<NotificationProviderStartupService> _logger;

    public NotificationProviderStartupService(IServiceScopeFactory scopeFactory, ILogger<NotificationProviderStartupService> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The scope, and the scoped service resolved from it, is disposed when the try block
            // exits.
            using var scope = _scopeFactory.CreateScope();
            var entry = scope.ServiceProvider.GetRequiredService<NotificationProviderEntryService>();
            await entry.EnsureProvidersRegisteredAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to register notification provider entries on startup; providers will use defaults until next restart");
        }
    }

    /// <summary>
    /// There is no shutdown work, because registration happens only at start.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
