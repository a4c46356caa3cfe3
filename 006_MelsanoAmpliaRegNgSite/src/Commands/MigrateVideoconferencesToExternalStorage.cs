/*
 * Copies videoconference recordings from the internal blob storage to the external blob storage
 * and records each copy in the database, then can optionally clear the original storage id. A
 * pending recording has a RecordingStorageId and no EncryptedRecordingStorageId. RunAsync parses
 * the optional arguments into the fields, then migrateDataAsync reads pending rows in batches
 * ordered by Id. For each row it copies the blob under the same id, sets
 * EncryptedRecordingStorageId and saves right away. When --clearrecordingstorageid is given, a
 * second batched pass nulls RecordingStorageId on every row whose two ids match, and a summary
 * with counts and elapsed time is printed.
 */
using Melsano.Spa.Engine.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Commands;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.EntityFrameworkCore;

// Ignore Spelling: args

namespace Melsano.AmpliaRegNg.Site.Commands
{
    [Command("migrate-videoconferences-to-external-storage", "Migrate videoconferences to external storage, optional args --batchsize X --logfrequency Y --clearrecordingstorageid")]
    public class MigrateVideoconferencesToExternalStorage : ICommand
    {
        /// <summary>
        /// Set only by the --clearrecordingstorageid flag; while false the clearing pass is skipped
        /// and the original ids stay in place.
        /// </summary>
        private bool clearRecordingStorageId;
        private readonly AppDbContext dbContext;
        private readonly Services.BlobStorage blobStorage;
        private readonly ExternalBlobStorage externalBlobStorage;
        /// <summary>
        /// 1 logs every record, N logs every Nth record, and 0 turns per-record progress lines off;
        /// error lines are printed regardless.
        /// </summary>
        private int logFrequency = 1;
        private int batchSize = 100;

        public MigrateVideoconferencesToExternalStorage(AppDbContext dbContext, Services.BlobStorage blobStorage, ExternalBlobStorage externalBlobStorage)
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

            // Counted once before any work, so it stays fixed and serves as the denominator in the
            // "(index/total)" progress lines.
            var totalPending = await getCountAsync();
            Console.WriteLine($"Found {totalPending} videoconferences to migrate");

            var startTime = DateTime.UtcNow;
            var processed = 0;

            List<VideoConference> batch;
            do
            {
                // A migrated row leaves the pending query once saved, while a failed row stays
                // pending. Rows are handled in ascending Id, so every failed row has a lower Id
                // than any unprocessed row, and skipping errorCount rows jumps past exactly those.
                // Example: a batch of 100 with 3 failures means the next query skips those 3 and
                // returns the next 100 unprocessed rows. The loop ends when the query returns
                // nothing.
                batch = await getQuery()
                    .OrderBy(vc => vc.Id)
                    .Skip(errorCount)
                    .Take(batchSize)
                    .ToListAsync();

                foreach (var vc in batch)
                {
                    // Counts every attempted row across all batches, failures included.
                    var index = ++processed;

                    try
                    {
                        logIfFrequency(index, $"({index}/{totalPending}) Migrating videoconference {vc.Id}...");

                        // The pending filter guarantees RecordingStorageId is set, and the same id
                        // is reused as the key in external storage.
                        using var fromStream = await blobStorage.OpenReadAsync(Classes.BlobStorageFolders.VideoConferenceRecordings, vc.RecordingStorageId!.Value);
                        await externalBlobStorage.PutAsync(Classes.BlobStorageFolders.VideoConferenceRecordings, vc.RecordingStorageId!.Value, fromStream);

                        // Saving per record persists each success at once and drops that row from
                        // the pending query before the next batch is read.
                        vc.EncryptedRecordingStorageId = vc.RecordingStorageId!.Value;
                        await dbContext.SaveChangesAsync();

                        migratedCount++;
                        logIfFrequency(index, $"({index}/{totalPending}) Migrated videoconference {vc.Id}!");
                    }
                    catch (Exception ex)
                    {
                        errorCount++;
                        // Resets the tracked value, so a change left by a failed save is not
                        // written by the next record's SaveChangesAsync and the row stays pending,
                        // which keeps the Skip(errorCount) arithmetic correct.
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
                    // Only rows whose two ids match are cleared, so a row without a successful
                    // copy keeps its original id.
                    batch = await dbContext.VideoConferences
                        .Where(vc => vc.RecordingStorageId != null && vc.EncryptedRecordingStorageId != null && vc.RecordingStorageId == vc.EncryptedRecordingStorageId)
                        .OrderBy(vc => vc.Id)
                        .Take(batchSize)
                        .ToListAsync();

                    foreach (var hf in batch)
                    {
                        hf.RecordingStorageId = null;
                    }

                    // Once saved, the cleared rows no longer match the filter, so each query
                    // returns fresh rows and the loop stops on the first empty batch.
                    await dbContext.SaveChangesAsync();
                } while (batch.Any());

                Console.WriteLine("Recording storage id cleared");
            }

            // The elapsed time covers the copy phase and, when enabled, the clearing phase.
            var elapsed = DateTime.UtcNow - startTime;

            Console.WriteLine();
            Console.WriteLine("Migration completed");
            Console.WriteLine($"Total migrated: {migratedCount}");
            Console.WriteLine($"Errors: {errorCount}");
            Console.WriteLine($"Time elapsed: {elapsed:g}");
        }

        private void logIfFrequency(int index, string log)
        {
            // Example: with logFrequency 10, the 10th, 20th, 30th and later records are logged.
            if (logFrequency > 0 && index % logFrequency == 0)
            {
                Console.WriteLine(log);
            }
        }

        private IQueryable<VideoConference> getQuery()
        {
            return dbContext.VideoConferences
                .Where(vc => vc.RecordingStorageId != null && vc.EncryptedRecordingStorageId == null);
        }

        private Task<int> getCountAsync()
        {
            return getQuery().CountAsync();
        }

        /// <summary>
        /// Flags are matched case-insensitively and unknown tokens are ignored. A flag that takes a
        /// value consumes the next token through i++, and a missing or invalid value throws.
        /// --logfrequency accepts 0, while --batchsize must be at least 1.
        /// </summary>
        private void consumeArgs(List<string> args)
        {
            for (var i = 0; i < args.Count; i++)
            {
                switch (args[i].ToLower())
                {
                    case "--logfrequency":
                        if (i + 1 < args.Count && int.TryParse(args[i + 1], out var logFrequencyValue) && logFrequencyValue >= 0)
                        {
                            logFrequency = logFrequencyValue;
                            i++;
                        }
                        else
                        {
                            throw new ArgumentException("Invalid argument for --logFrequency");
                        }
                        break;

                    case "--batchsize":
                        if (i + 1 < args.Count && int.TryParse(args[i + 1], out var batchSizeValue) && batchSizeValue > 0)
                        {
                            batchSize = batchSizeValue;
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
}
