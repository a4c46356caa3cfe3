/*
 * Stores the video identification response for orders that have a video identification session but
 * no response blob. For each order, it asks IRestBioService for the session status and treats a
 * session with a failure value as an error. Otherwise it serializes a VideoIdentificationDataJson
 * built from that status into blob storage under a new Guid, then saves that Guid on the order.
 * Orders are read in Id-ordered batches that skip the failures counted so far. RunAsync parses the
 * optional flags first, and a summary closes the run.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;
using PhoneNumbers;
using Melsano.TelreTo.Client;
using Melsano.AmpliaRegNg.Site.Classes;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Registers the command under this name, with a help text naming its optional flags.
/// </summary>
[Command("fill-video-identification-response-command",
        """
        Fill video identification response command, optional args --batchsize X --logfrequency Y
        """)]
public class FillVideoIdentificationResponseCommand : ICommand
{
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly IRestBioService restBioService;

    /// <summary>
    /// Progress is logged every Nth order, and 0 turns it off.
    /// </summary>
    private int logFrequency = 1;
    /// <summary>
    /// Orders read per query; only values above 0 are accepted.
    /// </summary>
    private int batchSize = 100;
    public FillVideoIdentificationResponseCommand(AppDbContext dbContext, BlobStorage blobStorage, IRestBioService restBioService)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.restBioService = restBioService;
    }

    public async Task RunAsync(List<string> args)
    {
        if (args.Any())
        {
            consumeArgs(args);
        }
        await fillVideoIdentificationResponseAsync();
    }

    private async Task fillVideoIdentificationResponseAsync()
    {
        int generatedCount = 0;
        int errorCount = 0;

        // Counted once, so progress lines keep the starting total.
        var totalPending = await getCountAsync();
        Console.WriteLine($"Found {totalPending} orders without video identification response data");

        var startTime = DateTime.UtcNow;
        int processed = 0;
        List<Order> batch;

        do
        {

            // Once its blob id is saved, an order leaves the filter. Failed orders keep a null id
            // and lie below every unprocessed Id, so Skip(errorCount) lands on the first
            // unprocessed order. For example, 2 failures in a batch of 100 make the next query
            // skip 2 rows.
            batch = await getQuery()
                .OrderBy(ra => ra.Id)
                .Skip(errorCount)
                .Take(batchSize)
                .ToListAsync();

            foreach (var o in batch)
            {
                // Counts failures as well, so index is the attempt number.
                var index = ++processed;

                try
                {
                    logIfFrequency(index, $"({index}/{totalPending}) Processing order {o.Id} data...");

                    // The session id is not null here because the query requires it.
                    var sessionInfo = await restBioService.GetVideoIdentificationSessionStatusAsync(o.VideoIdentificationSessionId!.Value);

                    // Throwing sends the order to the catch block, so it is counted as failed and
                    // stays pending.
                    if (sessionInfo.Failure.HasValue)
                    {
                        throw new InvalidOperationException("Found video identification with failure value: " + sessionInfo.Failure.Value.ToString());
                    }

                    var videoIdentificationResponse = new VideoIdentificationDataJson(sessionInfo);

                    // The Guid is set first so that the blob and the order share the same id.
                    o.VideoIdentificationResponseBlobId = Guid.NewGuid();
                    // The blob is written before the save, so a saved order's id always refers to
                    // a blob that has already been stored.
                    await blobStorage.PutStringAsync(BlobStorageFolders.videoIdentificationResponses, o.VideoIdentificationResponseBlobId.Value, videoIdentificationResponse.Serialize());

                    // Each order is saved separately, so earlier orders stay saved if a later one
                    // fails.
                    await dbContext.SaveChangesAsync();

                    generatedCount++;

                    logIfFrequency(index, $"({index}/{totalPending}) Processed order {o.Id} data!");
                }
                catch (Exception ex)
                {
                    errorCount++;
                    // Resets the id to null, the value the filter expects, so a later
                    // SaveChangesAsync for another order does not write this Guid. If the failure
                    // came before the Guid was set, this changes nothing.
                    o.VideoIdentificationResponseBlobId = null;

                    Console.WriteLine($"({index}) Error processing order {o.Id} data: {ex.Message}");
                }
            }
        }
        while (batch.Any());

        var timeElapsed = DateTime.UtcNow - startTime;
        Console.WriteLine();
        Console.WriteLine("Data filling completed");
        Console.WriteLine($"Total orders updated: {generatedCount}");
        Console.WriteLine($"Errors: {errorCount}");
        Console.WriteLine($"Time elapsed: {timeElapsed:g}");
    }

    private void logIfFrequency(int index, string log)
    {
        // With logFrequency 10, lines for 10, 20 and so on are printed. A value of 0 prints none.
        if (logFrequency > 0 && (index % logFrequency) == 0)
        {
            Console.WriteLine(log);
        }
    }

    private IQueryable<Order> getQuery()
    {
        // An order is pending only while it has a session id and no response blob id.
        return dbContext.Orders
            .Where(o => o.VideoIdentificationSessionId.HasValue && !o.VideoIdentificationResponseBlobId.HasValue);
    }

    private Task<int> getCountAsync()
    {
        return getQuery().CountAsync();
    }
    /// <summary>
    /// Flags match after lowercasing, a valid value is consumed by the extra i++, and unknown
    /// tokens are ignored. A missing or invalid value throws ArgumentException before any order is
    /// read.
    /// </summary>
    private void consumeArgs(List<string> args)
    {
        for (int i = 0; i < args.Count; i++)
        {
            switch (args[i].ToLower())
            {

                case "--logfrequency":
                    if (i + 1 < args.Count && int.TryParse(args[i + 1], out int logFreq) && logFreq >= 0)
                    {
                        logFrequency = logFreq;
                        i++;
                        continue;
                    }
                    throw new ArgumentException("Invalid argument for --logFrequency");

                case "--batchsize":
                    if (i + 1 < args.Count && int.TryParse(args[i + 1], out int size) && size > 0)
                    {
                        batchSize = size;
                        i++;
                        continue;
                    }
                    throw new ArgumentException("Invalid argument for --batchsize");
            }
        }
    }

}
