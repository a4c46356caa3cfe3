/*
 * Copies videoconference recordings from internal blob storage to external blob storage. Each
 * copied row is marked by setting EncryptedRecordingStorageId to its RecordingStorageId. Pending
 * rows are read in pages ordered by id, and each row is saved on its own. A later pass, enabled by
 * --clearrecordingstorageid, can null RecordingStorageId on rows whose two ids match. Totals and
 * elapsed time are printed at the end.
 */
using Melsano.Spa.Engine.Services;
using System.Security.Cryptography;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("migrate-videoconferences-to-external-storage", "Migrate videoconferences to external storage, optional args --batchsize X --logfrequency Y --clearrecordingstorageid")]
public class MigrateVideoconferencesToExternalStorageCommand : ICommand
{
    /// <summary>
    /// Set only by the --clearrecordingstorageid flag. It enables the second pass that clears
    /// RecordingStorageId.
    /// </summary>
    private bool clearRecordingStorageId = false;
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly ExternalBlobStorage externalBlobStorage;

    /// <summary>
    /// A value of 1 logs every item and N logs every Nth item. 0 turns off per-item progress logs,
    /// though errors are still printed.
    /// </summary>
    private int logFrequency = 1;
    private int batchSize = 100;

    public MigrateVideoconferencesToExternalStorageCommand(
        AppDbContext dbContext,
        BlobStorage blobStorage, ExternalBlobStorage externalBlobStorage)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.externalBlobStorage = externalBlobStorage;
    }

    public async Task RunAsync(List<string> args)
    {
        if (args.Any())
        {
            consumeArgs(args);
        }

        await migrateDataAsync(logFrequency);
    }

    private async Task migrateDataAsync(int logFrequency)
    {
        var migratedCount = 0;
        var errorCount = 0;

        // The total is counted once, so it only labels progress. It is not used to stop the loop.
        var totalPending = await getCountAsync();
        Console.WriteLine($"Found {totalPending} videoconferences to migrate");

        var startTime = DateTime.UtcNow;

        var processed = 0;
        List<VideoConference> batch;
        do
        {
            // Migrated rows drop out of getQuery, while failed rows stay at the front of the id
            // order, so skipping errorCount rows passes over them. For example, with batchSize 100
            // and 3 failures in the first page, the next query skips those 3 and takes the next
            // 100 pending rows. The loop ends when a page comes back empty.
            batch = await getQuery()
                .OrderBy(vc => vc.Id)
                .Skip(errorCount)
                .Take(batchSize)
                .ToListAsync();

            foreach (var vc in batch)
            {
                var index = ++processed;
                try
                {
                    logIfFrequency(index, $"({index}/{totalPending}) Migrating videoconference {vc.Id}...");

                    // The Value read succeeds because getQuery only selects rows with a
                    // RecordingStorageId.
                    using var fromStream = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoConferenceRecordings, vc.RecordingStorageId!.Value);
                    await externalBlobStorage.PutAsync(BlobStorageFolders.VideoConferenceRecordings, vc.RecordingStorageId.Value, fromStream);

                    // The same id serves as the marker that takes the row out of the pending
                    // query. Saving each row keeps earlier progress if a later row fails.
                    vc.EncryptedRecordingStorageId = vc.RecordingStorageId.Value;
                    await dbContext.SaveChangesAsync();

                    migratedCount++;

                    logIfFrequency(index, $"({index}/{totalPending}) Migrated videoconference {vc.Id}!");
                }
                catch (Exception ex)
                {
                    errorCount++;
                    // If SaveChangesAsync threw after the marker was set, the tracked row would
                    // still hold it. Resetting it keeps a later save from marking the row as
                    // migrated.
                    vc.EncryptedRecordingStorageId = null;
                    Console.WriteLine($"({index}) Error migrating {vc.Id}: {ex.Message}");
                }
            }
        } while (batch.Any());

        if (clearRecordingStorageId)
        {
            Console.WriteLine("Clearing recording storage id");
            do
            {
                // This matches rows marked as migrated, including those from earlier runs. Once
                // cleared, a row no longer matches, so the loop ends when none are left.
                batch = await dbContext.VideoConferences
                    .Where(vc => vc.RecordingStorageId.HasValue && vc.EncryptedRecordingStorageId.HasValue && vc.RecordingStorageId.Value == vc.EncryptedRecordingStorageId.Value)
                    .OrderBy(vc => vc.Id)
                    .Take(batchSize)
                    .ToListAsync();

                foreach (var vc in batch)
                {
                    vc.RecordingStorageId = null;
                }

                await dbContext.SaveChangesAsync();
            } while (batch.Any());

            Console.WriteLine("Recording storage id cleared");
        }

        var elapsed = DateTime.UtcNow - startTime;

        Console.WriteLine();
        Console.WriteLine("Migration completed");
        Console.WriteLine($"Total migrated: {migratedCount}");
        Console.WriteLine($"Errors: {errorCount}");
        Console.WriteLine($"Time elapsed: {elapsed:g}");
    }

    private void logIfFrequency(int index, string log)
    {
        // The logFrequency > 0 check avoids a modulo by zero when logging is turned off.
        if (logFrequency > 0 && index % logFrequency == 0)
        {
            Console.WriteLine(log);
        }
    }

    private IQueryable<VideoConference> getQuery()
    {
        return dbContext.VideoConferences
            .Where(vc => vc.RecordingStorageId.HasValue && !vc.EncryptedRecordingStorageId.HasValue);
    }

    private Task<int> getCountAsync()
    {
        return getQuery().CountAsync();
    }

    private void consumeArgs(List<string> args)
    {
        for (int i = 0; i < args.Count; i++)
        {
            switch (args[i].ToLower())
            {
                case "--logfrequency":
                    // Zero is allowed here and means no progress lines.
                    if (i + 1 < args.Count && int.TryParse(args[i + 1], out int logFrequency) && logFrequency >= 0)
                    {
                        this.logFrequency = logFrequency;
                        i++;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid argument for --logFrequency");
                    }

                    break;
                case "--batchsize":
                    // The batch size must be positive. With Take(0), the first page would be empty
                    // and nothing would be migrated.
                    if (i + 1 < args.Count && int.TryParse(args[i + 1], out int batchFrequency) && batchFrequency > 0)
                    {
                        this.batchSize = batchFrequency;
                        i++;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid argument for --batchsize");
                    }

                    break;
                case "--clearrecordingstorageid":
                    clearRecordingStorageId = true;
                    break;
            }
        }
    }
}
