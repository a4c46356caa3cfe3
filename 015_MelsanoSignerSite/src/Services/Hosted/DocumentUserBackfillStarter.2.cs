/*
 * Runs once as the host starts and decides whether the document-user denormalization backfill must
 * be queued. It opens its own DI scope, checks for a global settings row and looks in the SQL
 * Server catalog for the list index. It returns early only when both are found; every other
 * outcome, including any exception, hands the job to the scheduler. Nothing is done on shutdown.
 */
using Hangfire;
using static Melsano.Signer.Site.Classes.Constants;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Melsano.Spa.Engine.Services;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services.Hosted;

/// <summary>
/// IHostedService that kicks off <see cref="IDocumentUserDenormalizationJob"/> on startup,
/// unless the backfill has been recorded as complete AND the covering
/// index (IX_DocumentUsers_UserId_DocumentStatusCode_DocumentUpdateDateUtc) exists.
/// If the check itself fails, the job is enqueued anyway.
/// </summary>
public class DocumentUserBackfillStarter : IHostedService
{
    /// <summary>
    /// Passed to the sys.indexes query as a parameter, so it must match the index name exactly.
    /// </summary>
    private const string ListIndexName = "IX_DocumentUsers_UserId_DocumentStatusCode_DocumentUpdateDateUtc";
    private readonly IServiceScopeFactory scopeFactory;
    private readonly IJobScheduler jobScheduler;
    private readonly ILogger<DocumentUserBackfillStarter> logger;

    public DocumentUserBackfillStarter(IServiceScopeFactory scopeFactory, IJobScheduler jobScheduler, ILogger<DocumentUserBackfillStarter> logger)
    {
        this.scopeFactory = scopeFactory;
        this.jobScheduler = jobScheduler;
        this.logger = logger;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Hosted services live in the root provider, so the scoped AppDbContext is resolved
            // from this scope, which is disposed when the try block ends.
            await using var scope = scopeFactory.CreateAsyncScope();
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();

            var completedKey = Settings.DocumentUserDenormalizationCompleted.Key;
            // A match needs the global row (no agent, no subscription) whose value is exactly
            // bool.TrueString, "True".
            var completedValue = bool.TrueString;

            // Both must be true to skip.
            var settingPresent = await db.Settings.AnyAsync(
                s => s.Key == completedKey && s.AgentId == null && s.SubscriptionId == null && s.Value == completedValue,
                cancellationToken);

            // {0} is sent as a parameter, and OBJECT_ID limits the match to an index on the
            // DocumentUsers table.
            var coveringIndexPresent = await db.Database.SqlQueryRaw<int>(
                    "SELECT CAST(1 AS int) AS Value FROM sys.indexes WHERE name = {0} AND object_id = OBJECT_ID('DocumentUsers')",
                    ListIndexName)
                .AnyAsync(cancellationToken);

            if (settingPresent && coveringIndexPresent)
                return;

            enqueueSetupJob();
        }
        catch (Exception ex)
        {
            // Catching Exception also covers a cancelled startup token, so even then the job is
            // queued.
            logger.LogWarning(ex, "Failed to check DocumentUser denormalization/index state on startup; enqueuing the setup job anyway.");
            enqueueSetupJob();
        }
    }

    private void enqueueSetupJob()
    {
        jobScheduler.Enqueue<IDocumentUserDenormalizationJob>(j => j.RunAsync(Hangfire.JobCancellationToken.Null));
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
