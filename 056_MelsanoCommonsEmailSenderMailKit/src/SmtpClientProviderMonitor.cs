/*
 * Hosted service that enables connection pooling on start and then, every five seconds, asks
 * SmtpClientProvider to disconnect expired pooled clients. On stop it cancels the loop, waits for
 * it to finish, and disposes the provider's pools asynchronously.
 */
using Melsano.Abstractions;
using Microsoft.Extensions.Hosting;

namespace Melsano.Commons.EmailSender.MailKit;

internal class SmtpClientProviderMonitor : IHostedService
{
    private static readonly TimeSpan MonitorPeriod = TimeSpan.FromSeconds(5);

    private readonly SmtpClientProvider smtpClientProvider;
    private readonly IDelayProvider delayProvider;
    private Task? monitorTask;
    private readonly CancellationTokenSource monitorTaskCts = new();

    public SmtpClientProviderMonitor(SmtpClientProvider smtpClientProvider, IDelayProvider delayProvider)
    {
        this.smtpClientProvider = smtpClientProvider;
        this.delayProvider = delayProvider;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        smtpClientProvider.EnablePooling();
        monitorTask = Task.Run(() => monitorLoopAsync(monitorTaskCts.Token));
        return Task.CompletedTask;
    }

    private async Task monitorLoopAsync(CancellationToken ct)
    {
        // Cleaning runs before the first delay, so expired entries are checked as soon as the
        // service starts. The loop ends when the token is cancelled, and an
        // OperationCanceledException it throws is absorbed by StopAsync.
        while (!ct.IsCancellationRequested)
        {
            await smtpClientProvider.CleanPoolsAsync(ct);
            await delayProvider.Delay(MonitorPeriod, ct);
        }
    }

    public async Task StopAsync(CancellationToken ct)
    {
        monitorTaskCts.Cancel();
        try
        {
            await monitorTask!;
        }
        catch (OperationCanceledException)
        {
        }

        await smtpClientProvider.DisposeAsync(ct);
    }
}
