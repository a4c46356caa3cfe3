/*
 * Fills the IBGE code for service places whose IbgeCode is null or empty, asking
 * GeolocationService for each code. Each update also records an IbgeCodeUpdated event. RunAsync
 * reads the optional flags first. Places are then read in Id-ordered batches that skip the
 * failures counted so far, and each place is saved on its own. Failures undo the pending changes,
 * and a summary is printed after the first empty batch.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;
using PhoneNumbers;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Registers the command under this name, with a help text naming its optional flags.
/// </summary>
[Command("fill-service-places-igbe-code-command",
        """
        Fill service places igbe code command, optional args --batchsize X --logfrequency Y
        """)]
public class FillServicePlacesIgbeCodeCommand : ICommand
{
    private readonly AppDbContext dbContext;
    private readonly GeolocationService geolocationService;
    private readonly EntitiesRepository entitiesRepository;

    /// <summary>
    /// Progress is logged every Nth place, and 0 disables it.
    /// </summary>
    private int logFrequency = 1;
    /// <summary>
    /// Places read per query; the value must be above 0.
    /// </summary>
    private int batchSize = 100;

    public FillServicePlacesIgbeCodeCommand(AppDbContext dbContext, GeolocationService geolocationService, EntitiesRepository entitiesRepository)
    {
        this.dbContext = dbContext;
        this.geolocationService = geolocationService;
        this.entitiesRepository = entitiesRepository;
    }

    public async Task RunAsync(List<string> args)
    {
        if (args.Any())
        {
            consumeArgs(args);
        }
        await fillServicePlacesIbgeCodesAsync();
    }

    private async Task fillServicePlacesIbgeCodesAsync()
    {
        int generatedCount = 0;
        int errorCount = 0;

        // Taken once, so progress lines show the starting total.
        var totalPending = await getCountAsync();
        Console.WriteLine($"Found {totalPending} service places without ibge codes");

        var startTime = DateTime.UtcNow;
        int processed = 0;
        List<ServicePlace> batch;

        do
        {

            // A place saved with a non-empty code leaves the filter. Failed places keep matching
            // with Ids below every unprocessed one, so skipping errorCount rows lands on the first
            // unprocessed place. The loop stops when a query returns nothing.
            batch = await getQuery()
                .OrderBy(sp => sp.Id)
                .Skip(errorCount)
                .Take(batchSize)
                .ToListAsync();

            foreach (var sp in batch)
            {
                // Includes failed places, so it counts attempts rather than updates.
                var index = ++processed;

                try
                {
                    logIfFrequency(index, $"({index}/{totalPending}) Processing ibge code for Service Place {sp.Id}...");

                    // The whole place is passed to the geolocation service to look up its code.
                    sp.IbgeCode = await geolocationService.GetIbgeCodeAsync(sp);

                    // Adds an IbgeCodeUpdated event for the place with the new code in its text.
                    // It comes before the save below.
                    entitiesRepository.AddEvent(null, EventTypes.IbgeCodeUpdated, sp, "IBGE Code setted to " + sp.IbgeCode);

                    // Each place is saved separately, so places saved earlier stay saved when a
                    // later one fails.
                    await dbContext.SaveChangesAsync();

                    generatedCount++;

                    logIfFrequency(index, $"({index}/{totalPending}) Processed ibge code for Service Place {sp.Id}!");
                }
                catch (Exception ex)
                {
                    // Raising errorCount also moves the next query's Skip past this place.
                    errorCount++;

                    // Drop the unsaved changes of this place so later saves do not carry them.
                    dbContext.ChangeTracker.UndoPendingChanges();

                    Console.WriteLine($"({index}) Error processing ibge code for {sp.Id}: {ex.Message}");
                }
            }
        }
        while (batch.Any());

        var timeElapsed = DateTime.UtcNow - startTime;
        Console.WriteLine();
        Console.WriteLine("Data filling completed");
        Console.WriteLine($"Total service places updated: {generatedCount}");
        Console.WriteLine($"Errors: {errorCount}");
        Console.WriteLine($"Time elapsed: {timeElapsed:g}");
    }

    private void logIfFrequency(int index, string log)
    {
        // With logFrequency 25, lines for index 25, 50 and so on are printed. A value of 0 prints
        // none.
        if (logFrequency > 0 && (index % logFrequency) == 0)
        {
            Console.WriteLine(log);
        }
    }

    private IQueryable<ServicePlace> getQuery()
    {
        // Null and empty codes both count as pending.
        return dbContext.ServicePlaces
            .Where(sp => string.IsNullOrEmpty(sp.IbgeCode));
    }

    private Task<int> getCountAsync()
    {
        return getQuery().CountAsync();
    }
    /// <summary>
    /// Flags are lowercased before matching, so "--BatchSize 50" sets batchSize to 50, and the
    /// extra i++ passes over the value. Unknown tokens are ignored. A missing, non-numeric or
    /// out-of-range value throws ArgumentException.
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
