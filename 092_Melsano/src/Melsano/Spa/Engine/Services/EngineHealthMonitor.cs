/*
 * Records this server's health in the Servers table. InitializeAsync must run first: it inserts a
 * row under a new Guid, keeps that id and starts a background loop. The loop calls CheckAsync,
 * then waits IntervalOnSuccess, until Dispose cancels the shared token. Each CheckAsync pass opens
 * its own scope and runs the registered IHealthCheck services in order, stopping at the first
 * failure. It then sets IsHealthy and updates the row's heartbeat. BlobStorageHealthCheck is one
 * such check: it writes a blob, reads it back and compares.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Runs the registered health checks now and then and records this server's state (its heartbeat, whether it is
/// healthy and which check failed) in the Servers table, which the servers list reads.
/// </summary>
public class EngineHealthMonitor<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
    TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles> : IHealthMonitor, IDisposable
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData,
        TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
{
    /// <summary>
    /// The root provider. Each pass creates a scope from it, so the DbContext and the checks are
    /// never shared between passes.
    /// </summary>
    private readonly IServiceProvider services;
    private readonly IOptions<HealthCheckConfig> healthCheckConfig;
    private readonly IExecutionLocator executionLocator;
    private readonly ILogger logger;
    /// <summary>
    /// Cancelled by Dispose. This ends both the pending delay and the loop condition.
    /// </summary>
    private readonly CancellationTokenSource stopping = new();
    /// <summary>
    /// Until InitializeAsync saves the row, this is Guid.Empty. A CheckAsync before then finds no
    /// row and records nothing.
    /// </summary>
    private Guid serverId;

    /// <summary>
    /// Null until the first CheckAsync pass finishes.
    /// </summary>
    public bool? IsHealthy { get; private set; }

    public EngineHealthMonitor(IServiceProvider services, IOptions<HealthCheckConfig> healthCheckConfig, IExecutionLocator executionLocator, ILoggerFactory loggerFactory)
    {
        this.services = services;
        this.healthCheckConfig = healthCheckConfig;
        this.executionLocator = executionLocator;
        logger = loggerFactory.CreateLogger(GetType());
    }

    /// <summary>
    /// Registers this server and starts the checks in the background.
    /// </summary>
    public async Task InitializeAsync()
    {
        using (var scope = services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<TAppDbContext>();
            var server = new Server { Id = Guid.NewGuid(), Name = executionLocator.GetCurrentLocation(), StartDate = DateTimeOffset.UtcNow, LastHeartbeat = DateTimeOffset.UtcNow, FailedHealthCheck = "" };
            db.Servers.Add(server);
            await db.SaveChangesAsync();
            // The id is kept only after the insert succeeds. If SaveChangesAsync throws,
            // InitializeAsync throws and no loop is started.
            serverId = server.Id;
        }
        logger.LogInformation(EventIds.HealthMonitorStarted, "Health monitor started for server {ServerId}", serverId);
        // Not awaited: InitializeAsync returns while the loop keeps running.
        _ = Task.Run(runAsync);
    }

    private async Task runAsync()
    {
        while (!stopping.IsCancellationRequested)
        {
            // The first pass runs as soon as the loop starts. The wait comes after it, and the
            // same wait follows healthy and failing passes (30 seconds by default).
            await CheckAsync(stopping.Token);
            // A cancelled delay is swallowed so the while test sees the cancellation and ends the
            // loop.
            try
            {
                await Task.Delay(healthCheckConfig.Value.IntervalOnSuccess, stopping.Token);
            }
            catch (OperationCanceledException)
            {
            }
        }
        logger.LogInformation(EventIds.HealthMonitorStopped, "Health monitor stopped");
    }

    /// <summary>
    /// Runs every health check once and records the result; the first failing check makes the server unhealthy.
    /// </summary>
    public async Task CheckAsync(CancellationToken ct)
    {
        using var scope = services.CreateScope();
        string? failed = null;
        // Checks run in their registration order, resolved from this pass's scope.
        foreach (var check in scope.ServiceProvider.GetServices<IHealthCheck>())
        {
            try
            {
                logger.LogDebug(EventIds.HealthCheckRunning, "Running health check {HealthCheck}", check.Name);
                // A check that returns without throwing counts as passed.
                await check.CheckHealthAsync(new HealthCheckContext(scope.ServiceProvider), ct);
            }
            catch (Exception ex) when (!ct.IsCancellationRequested)
            {
                logger.LogError(EventIds.HealthCheckFailed, ex, "Health check {HealthCheck} failed", check.Name);
                failed = check.Name;
                // Later checks are skipped, so only the first failing name is recorded.
                break;
            }
        }
        // Set before the database write, so IsHealthy reflects the checks even when recording
        // fails.
        IsHealthy = failed == null;
        try
        {
            var db = scope.ServiceProvider.GetRequiredService<TAppDbContext>();
            // Looked up by primary key. If the row is gone, the pass updates nothing.
            var server = await db.Servers.FindAsync(new object[] { serverId }, ct);
            if (server != null)
            {
                server.LastHeartbeat = DateTimeOffset.UtcNow;
                server.IsHealthy = failed == null;
                server.FailedHealthCheck = failed ?? ""; // the column is required: empty while healthy
                await db.SaveChangesAsync(ct);
            }
        }
        catch (Exception ex) when (!ct.IsCancellationRequested)
        {
            // Recording errors are logged, not thrown, so the loop keeps running.
            logger.LogError(EventIds.HealthCheckError, ex, "Error recording the server heartbeat");
        }
    }

    public void Dispose() => stopping.Cancel();
}

/// <summary>
/// Writes and reads back a heartbeat blob of this server, so a storage that cannot be reached makes the server unhealthy.
/// </summary>
public class BlobStorageHealthCheck : IHealthCheck
{
    private readonly IBlobStorage blobStorage;
    private readonly IExecutionLocator executionLocator;

    public BlobStorageHealthCheck(IBlobStorage blobStorage, IExecutionLocator executionLocator)
    {
        this.blobStorage = blobStorage;
        this.executionLocator = executionLocator;
    }

    public string Name => "BlobStorage";

    public async Task CheckHealthAsync(HealthCheckContext context, CancellationToken ct)
    {
        var folder = CommonBlobStorageFolders.ServerHeartbeats.ToString();
        // Each ':' becomes '-', so a location such as "web1:443" gives the blob "web1-443".
        // Servers with different locations write different blobs.
        var blobName = executionLocator.GetCurrentLocation().Replace(':', '-');
        // A round-trip timestamp differs on every pass, so reading back a blob left by an earlier
        // pass fails the comparison.
        var content = System.Text.Encoding.UTF8.GetBytes(DateTimeOffset.UtcNow.ToString("O"));
        await blobStorage.PutAsync(folder, blobName, content);
        var read = await blobStorage.GetAsync(folder, blobName);
        if (!read.AsSpan().SequenceEqual(content))
        {
            // CheckAsync catches this and records the server unhealthy under the name
            // "BlobStorage".
            throw new InvalidOperationException("The heartbeat blob read back differs from the one written");
        }
    }
}
