/*
 * Fetches each SAF occurrence flagged PendingSync from the SAF service and stores the raw response
 * as JSON in blob storage. Occurrences are paged in ascending Id order, with the last Id as cursor
 * and BatchSyncSize per page, and one client created per run serves all requests. A successful
 * response gets a fresh BlobId, turns PendingSync off and PendingProcess on, and records
 * LastSyncDate, which hands the occurrence to SafOccurrencesProcessJob. The previous blob is
 * deleted only after the database save.
 */
using Hangfire;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System.Text;
using Melsano.Abstractions;
using Melsano.SafClient;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public class SafOccurrencesSyncJob : BaseJob, ISafOccurrencesSyncJob
{
    private readonly SafClientFactory safClientFactory;
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly ITimeProvider timeProvider;
    private readonly IOptions<SafConfig> safConfig;

    public SafOccurrencesSyncJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        SafClientFactory safClientFactory,
        AppDbContext dbContext,
        BlobStorage blobStorage,
        ITimeProvider timeProvider,
        IOptions<SafConfig> safConfig
    ) : base(loggerFactory, executionLocator)
    {
        this.safClientFactory = safClientFactory;
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.timeProvider = timeProvider;
        this.safConfig = safConfig;
    }

    public Task RunAsync(IJobCancellationToken jct)
    {
        return RunAsync(null, jct, ct => runAsync(ct), autoDisableOnError: false);
    }

    private async Task runAsync(CancellationToken ct)
    {
        var query = dbContext.SafOccurrences
            .Where(sro => sro.PendingSync);
        // Returning early avoids creating a SAF client when nothing is pending.
        if (!await query.AnyAsync())
            return;

        var client = safClientFactory.CreateClient();
        Guid? lastId = default;
        var batchCount = 0;
        while (true)
        {
            var localQuery = query;
            if (lastId.HasValue)
                localQuery = localQuery.Where(q => q.Id > lastId.Value);
            var occurrences = await localQuery
                .OrderBy(q => q.Id)
                .Take(safConfig.Value.BatchSyncSize)
                .ToListAsync(ct);
            if (!occurrences.Any())
                break;
            foreach (var occurrence in occurrences)
            {
                ct.ThrowIfCancellationRequested();

                // The cursor moves before the remote call. An occurrence whose sync fails is
                // therefore skipped for the rest of this run but keeps PendingSync for a later
                // run.
                lastId = occurrence.Id;

                // Save blob to be deleted (on success inserting a replacement)
                Guid? blobToDelete = default;
                if (occurrence.BlobId.HasValue)
                    blobToDelete = occurrence.BlobId.Value;

                // get occurrence data
                var response = await client.sincronizaOcorrenciaAsync(new TComandoSincronizaOcorrencia
                {
                    numeroDaOcorrencia = occurrence.Number
                });
                // A non-Sucesso code leaves the occurrence untouched, with its old BlobId and
                // flags.
                if (response.codigo != TCodigoResposta.Sucesso)
                {
                    Logger.LogWarning("Error while syncing SAF occurrence ({Number}). Error: {Error}. Ignoring occurrence and continuing job",
                        occurrence.Number, JsonConvert.SerializeObject(response));
                    continue;
                }

                // Save response to blob
                occurrence.BlobId = Guid.NewGuid();
                occurrence.PendingSync = false;
                occurrence.PendingProcess = true;
                occurrence.LastSyncDate = timeProvider.Now;
                // The new blob is written before SaveChangesAsync, so a saved BlobId refers to a
                // blob that has already been stored.
                await blobStorage.PutAsync(BlobStorageFolders.SafOccurence, occurrence.BlobId.Value, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(response)));

                // Try to save to db
                await dbContext.SaveChangesAsync(ct);

                // Try to delete previous blob is any
                if (blobToDelete != null)
                {
                    try
                    {
                        // This delete runs only after the new BlobId is saved. If it fails, a
                        // warning is logged and the old blob stays in storage.
                        await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.SafOccurence, blobToDelete.Value);
                    }
                    catch (Exception exc)
                    {
                        Logger.LogWarning(exc, "Failed to delete blob {Id} from SafOccurence folder. Ignoring delete and continuing job", blobToDelete.Value);
                    }
                }
            }
            batchCount++;
        }
    }
}
