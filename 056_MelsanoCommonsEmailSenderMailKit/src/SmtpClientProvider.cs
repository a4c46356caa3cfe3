/*
 * Hands out SMTP connections as leases and takes them back. It keeps per-sender pools of idle
 * clients when the hosted monitor has enabled pooling and the sender's options request it.
 * GetClientAsync reuses a still-connected pooled client or otherwise connects and authenticates a
 * new one. ReleaseClient either pools the client with an expiry of now plus the keep-alive or
 * disconnects it. CleanPoolsAsync disconnects expired entries, and both dispose methods drain the
 * pools.
 */
using System.Collections.Concurrent;
using Melsano.Abstractions;
using MailKit.Net.Smtp;
using MailKit.Security;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.EmailSender.MailKit;

internal class SmtpClientProvider : IDisposable
{
    private readonly IServiceProvider serviceProvider;
    private readonly ITimeProvider timeProvider;
    private readonly ILogger<SmtpClientProvider> logger;
    /// <summary>
    /// Holds one bag of idle clients per sender name; names that differ only in case share a pool.
    /// </summary>
    private readonly ConcurrentDictionary<string, ConcurrentBag<PooledSmtpClient>> pools
        = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Stays false until EnablePooling runs from the monitor's StartAsync; while it is false,
    /// released clients are disconnected rather than pooled.
    /// </summary>
    private bool poolingEnabled = false;
    /// <summary>
    /// Set after the first pooling-disabled warning so that later calls skip it.
    /// </summary>
    private bool hasLoggedPoolingDisabled = false;
    private bool disposed;

    public SmtpClientProvider(IServiceProvider serviceProvider, ITimeProvider timeProvider, ILogger<SmtpClientProvider> logger)
    {
        this.serviceProvider = serviceProvider;
        this.timeProvider = timeProvider;
        this.logger = logger;
    }

    public void EnablePooling()
    {
        poolingEnabled = true;
        logger.LogInformation(MailKitEmailSenderEventIds.ConnectionPoolingEnabled, "Connection pooling is enabled");
    }

    public async Task CleanPoolsAsync(CancellationToken cancellationToken)
    {
        foreach (var pool in pools.Values)
        {
            await cleanPoolAsync(pool, cancellationToken);
        }
    }

    private async Task cleanPoolAsync(ConcurrentBag<PooledSmtpClient> pool, CancellationToken cancellationToken)
    {
        // The whole bag is drained before survivors are re-added, so the loop ends once the bag is
        // empty instead of taking back items it has just returned.
        var itemsToReturn = new List<PooledSmtpClient>();
        var itemsToKill = new List<PooledSmtpClient>();

        while (pool.TryTake(out var item))
        {
            // An entry whose KeepUntil equals now is kept. For example, a client released at
            // 10:00:00 with a 15-second keep-alive survives a check at 10:00:15 and is killed at
            // the next check after that.
            var list = timeProvider.Now <= item.KeepUntil ? itemsToReturn : itemsToKill;
            list.Add(item);
        }

        foreach (var item in itemsToReturn)
        {
            pool.Add(item);
        }

        // Disconnects happen only after the survivors are back in the bag, so slow disconnects do
        // not keep usable clients out of the pool.
        foreach (var item in itemsToKill)
        {
            await killAsync(item.Client, cancellationToken);
        }
    }

    public async Task<SmtpClientLease> GetClientAsync(string name, MailKitEmailSenderOptions options, CancellationToken cancellationToken)
    {
        // Rejects new leases once either dispose method has run.
        if (disposed)
            throw new InvalidOperationException("SMTP client pool is already disposed");

        SmtpClient? smtpClient = null;
        if (options.PoolConnections)
        {
            if (poolingEnabled)
            {
                var pool = getPool(name);
                // Takes clients until it finds one that is still connected. Disconnected clients
                // are disposed and dropped, and if the bag empties, a new connection is made
                // below.
                while (pool.TryTake(out var pooledClient))
                {
                    logger.LogDebug("Pooled client is still connected: {IsConnected}", pooledClient.Client.IsConnected);
                    if (pooledClient.Client.IsConnected)
                    {
                        smtpClient = pooledClient.Client;
                        break;
                    }

                    pooledClient.Client.Dispose();
                }
            }
            else if (!hasLoggedPoolingDisabled)
            {
                hasLoggedPoolingDisabled = true;
                logger.LogWarning(
                    "Email sender {EmailSender} is configured to pool connections but StartAsync was not called, thus pooling is disabled",
                    name
                );
            }
        }

        // Reached with null when the sender does not pool, when pooling was never enabled, or when
        // no pooled client was still connected.
        if (smtpClient == null)
        {
            smtpClient = await connectAsync(name, options, cancellationToken)
                .ConfigureAwait(false);
        }

        return new SmtpClientLease(smtpClient, name, options, this);
    }

    public void ReleaseClient(SmtpClientLease clientLease)
    {
        // Both the global flag and the sender's option must be true, or the client is disconnected
        // immediately. A pooled entry expires at now plus ConnectionKeepAlive, which is 15 seconds
        // by default.
        if (poolingEnabled && clientLease.Options.PoolConnections)
        {
            getPool(clientLease.SenderName).Add(
                new PooledSmtpClient(clientLease.Client, timeProvider.Now + clientLease.Options.ConnectionKeepAlive)
            );
        }
        else
        {
            kill(clientLease.Client);
        }
    }

    private ConcurrentBag<PooledSmtpClient> getPool(string name)
        => pools.GetOrAdd(name, _ => new());

    private async Task<SmtpClient> connectAsync(string name, MailKitEmailSenderOptions options, CancellationToken cancellationToken)
    {
        // Each connection gets its own transient protocol logger from the container.
        var smtpClient = new SmtpClient(serviceProvider.GetRequiredService<SmtpProtocolLogger>());

        // A custom certificate callback is installed only when the options accept any certificate
        // or pin a thumbprint; otherwise the client's default is left in place.
        if (options.DangerousAcceptAnyServerCertificate || !string.IsNullOrEmpty(options.ServerCertificateThumbprint))
        {
            smtpClient.ServerCertificateValidationCallback = new SmtpServerCertificateValidator(options, logger).ValidateCertificate;
        }

        // The TLS mode is chosen as follows: an explicit SecureSocketOption wins. Otherwise,
        // EnableSsl null gives StartTlsWhenAvailable, true gives StartTls and false gives None.
        await smtpClient.ConnectAsync(
            options.ServerHost,
            options.ServerPort,
            options.SecureSocketOption ?? (options.EnableSsl == null ? SecureSocketOptions.StartTlsWhenAvailable :
                options.EnableSsl.Value ? SecureSocketOptions.StartTls : SecureSocketOptions.None),
            cancellationToken
        );
        logger.LogInformation(MailKitEmailSenderEventIds.ClientConnected,
            "Connected to {ServerHost} for sender {SenderName}", options.ServerHost, name);

        // Authenticates only when both the username and the password are non-empty; otherwise the
        // connection stays unauthenticated.
        if (!string.IsNullOrEmpty(options.Username) && !string.IsNullOrEmpty(options.Password))
        {
            await smtpClient.AuthenticateAsync(options.Username, options.Password, cancellationToken);
            logger.LogInformation(MailKitEmailSenderEventIds.ClientAuthenticated,
                "Authenticated on {ServerHost} with userName {UserName} for sender {SenderName}", options.ServerHost,
                options.Username, name);
        }

        return smtpClient;
    }

    /// <summary>
    /// Sends QUIT, then disposes the client. Any exception is logged and swallowed so that cleanup
    /// continues with the remaining clients.
    /// </summary>
    private async Task killAsync(SmtpClient client, CancellationToken cancellationToken)
    {
        try
        {
            await client.DisconnectAsync(true, cancellationToken).ConfigureAwait(false);
            client.Dispose();
            logger.LogInformation(MailKitEmailSenderEventIds.ClientDisconnected, "Smtp client disconnected");
        }
        catch (Exception ex)
        {
            logger.LogError(MailKitEmailSenderEventIds.ClientDisconnectError, ex,
                "Error disconnecting SMTP client asynchronously");
        }
    }

    /// <summary>
    /// Synchronous counterpart of killAsync, used by ReleaseClient and Dispose.
    /// </summary>
    private void kill(SmtpClient client)
    {
        try
        {
            client.Disconnect(true);
            client.Dispose();
            logger.LogInformation(MailKitEmailSenderEventIds.ClientDisconnected, "Smtp client disconnected");
        }
        catch (Exception ex)
        {
            logger.LogError(MailKitEmailSenderEventIds.ClientDisconnectError, ex,
                "Error disconnecting SMTP client synchronously");
        }
    }

    /// <summary>
    /// Marks the provider as disposed, then drains every pool and disconnects each idle client.
    /// Clients that are currently leased are not held in the pools and are not touched here.
    /// </summary>
    public void Dispose()
    {
        if (disposed)
            return;

        disposed = true;
        foreach (var pool in pools.Values)
        {
            while (pool.TryTake(out var smtpClient))
            {
                kill(smtpClient.Client);
            }
        }
    }

    /// <summary>
    /// Async counterpart that the monitor's StopAsync calls. Whichever dispose method runs first
    /// does the draining, and the other returns at once.
    /// </summary>
    public async Task DisposeAsync(CancellationToken ct)
    {
        if (disposed)
            return;

        disposed = true;
        foreach (var pool in pools.Values)
        {
            while (pool.TryTake(out var smtpClient))
            {
                await killAsync(smtpClient.Client, ct);
            }
        }
    }

    /// <summary>
    /// Pool entry that pairs an idle client with the time after which CleanPoolsAsync disconnects
    /// it.
    /// </summary>
    private class PooledSmtpClient
    {
        public SmtpClient Client { get; }
        public DateTimeOffset KeepUntil { get; }

        public PooledSmtpClient(SmtpClient client, DateTimeOffset keepUntil)
        {
            Client = client;
            KeepUntil = keepUntil;
        }
    }
}
