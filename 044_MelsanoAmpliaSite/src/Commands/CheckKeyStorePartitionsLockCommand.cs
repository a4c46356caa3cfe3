/*
 * Compares the lock state that a key store reports for a partition with the PIN and PUK lock
 * counters stored in the database, and reports partitions where the two disagree. RunAsync first
 * parses arguments into instance fields, then runs either a date-filtered scan over partitions or
 * a check of one named partition. Both paths append rows to the shared results list. The optional
 * fixed-width table and CSV file are produced only after the chosen mode has filled that list. In
 * scan mode only misaligned partitions are recorded, while single-partition mode records its
 * partition either way.
 */
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Commands;

[Command("check-key-store-partitions-lock", "Checks lock status of key store partitions")]
public class CheckKeyStorePartitionsLockCommand : ICommand
{
    private static readonly Encoding Encoding = Encoding.UTF8;
    private readonly EntitiesRepository entitiesRepository;
    private readonly IKeyStoreProvider keyStoreProvider;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<CertificateManagementConfig> certificateManagementConfig;
    private readonly Melsano.Abstractions.ITimeProvider timeProvider;

    /// <summary>
    /// Starts as Unset, the enum's zero value. setMode uses this to reject a second mode flag, and
    /// RunAsync's default branch uses it to reject a call with no mode at all.
    /// </summary>
    private Modes mode;
    private string partitionName;
    private bool outputSummary;
    private string outputPath;
    private DateTimeOffset? createdBefore;
    private DateTimeOffset? createdAfter;

    /// <summary>
    /// Filled by addResult in either mode, then read by printSummaryOutput and writeResults.
    /// </summary>
    private readonly List<CheckResult> results = [];

    public CheckKeyStorePartitionsLockCommand(EntitiesRepository entitiesRepository, IKeyStoreProvider keyStoreProvider, IOptions<GeneralConfig> generalConfig,
        IOptions<CertificateManagementConfig> certificateManagementConfig, Melsano.Abstractions.ITimeProvider timeProvider)
    {
        this.entitiesRepository = entitiesRepository;
        this.keyStoreProvider = keyStoreProvider;
        this.generalConfig = generalConfig;
        this.certificateManagementConfig = certificateManagementConfig;
        this.timeProvider = timeProvider;
    }

    public async Task RunAsync(List<string> args)
    {
        // Parsing must run first because it sets the mode, date filters and output options that
        // everything below reads. It throws on unknown or incomplete options before any database
        // access.
        parseArgs(args);

        switch (mode)
        {
            case Modes.ScanPartitions:
                await scanPartitionsAsync();
                break;
            case Modes.CheckPartition:
                await checkPartitionAsync();
                break;
            // Reached only when mode is still Unset, meaning neither --scan nor --partition was
            // passed.
            default:
                throw new Exception("Pass --scan to check all partitions with misaligned lock states or --partition to check a specific partition");
        }

        if (outputSummary)
        {
            printSummaryOutput();
        }

        if (!string.IsNullOrEmpty(outputPath))
        {
            writeResults();
        }

        Console.WriteLine("");
    }

    private async Task scanPartitionsAsync()
    {
        IQueryable<KeyStorePartition> query = entitiesRepository.KeyStorePartitions;

        if (createdAfter != null)
        {
            // Bounds are converted to UTC to match DateCreatedUtc. createdAfter is inclusive and
            // createdBefore is exclusive, so a partition created exactly at the after bound is
            // kept and one created exactly at the before bound is dropped.
            query = query.Where(ksp => ksp.DateCreatedUtc >= createdAfter.Value.UtcDateTime);
        }

        if (createdBefore != null)
        {
            query = query.Where(ksp => ksp.DateCreatedUtc < createdBefore.Value.UtcDateTime);
        }

        // Partitions are streamed rather than loaded into a list. Each is checked inside its own
        // try, so a failing key store lookup or status call is logged and the scan moves on to the
        // next partition.
        await foreach (KeyStorePartition partition in query.AsAsyncEnumerable())
        {
            try
            {
                IKeyStore keyStore = keyStoreProvider.GetKeyStore(partition.KeyStore);

                // Key stores that cannot report lock status are skipped silently here, whereas
                // checkPartitionAsync throws for them.
                if (!keyStore.SupportsGetPartitionLockStatus)
                {
                    continue;
                }

                KeyStorePartitionLockStatus lockStatus = await keyStore.GetPartitionLockStatusAsync(partition);

                if (isMisaligned(partition, lockStatus))
                {
                    addResult(partition, lockStatus);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error checking partition {partition.Name}: {ex}");
            }
        }

        Console.WriteLine("");
        Console.WriteLine($"Misaligned partitions found: {results.Count}");
    }

    private async Task checkPartitionAsync()
    {
        Console.WriteLine("Fetching partition ...");

        // Looks up an exact name match. With no ordering applied, duplicate names would yield
        // whichever row the database returns first.
        KeyStorePartition partition = await entitiesRepository.KeyStorePartitions.FirstOrDefaultAsync(ksp => ksp.Name == partitionName);

        if (partition == null)
        {
            throw new Exception("partitionName " + partitionName + " is not valid.");
        }

        Console.WriteLine($"Fetched {partition.Name} ({partition.Id})");

        IKeyStore keyStore = keyStoreProvider.GetKeyStore(partition.KeyStore);

        if (!keyStore.SupportsGetPartitionLockStatus)
        {
            throw new Exception($"Partition {partition.Name} ({partition.Id}) does not support checking lock status.");
        }

        KeyStorePartitionLockStatus lockStatus = await keyStore.GetPartitionLockStatusAsync(partition);

        Console.WriteLine();

        if (isMisaligned(partition, lockStatus))
        {
            Console.WriteLine($"Partition {partition.Name} ({partition.Id}) has misaligned lock states (found {lockStatus.FailedAttempts} failed attempts while Amplia only counts {partition.PinLock.FailedAttempts + (partition.PukLock?.FailedAttempts ?? 0)} attempts)");
        }
        else
        {
            Console.WriteLine($"Partition {partition.Name} ({partition.Id}) has normal lock states");
        }

        // Unlike the scan, this partition is recorded whether or not it is misaligned, so the
        // summary and CSV always hold exactly one row in this mode.
        addResult(partition, lockStatus);
    }

    /// <summary>
    /// Flags two cases. The first is when the store counts more failed attempts than the PIN and
    /// PUK counters combined: for example, store 5 against PIN 3 plus PUK 1 (total 4) is
    /// misaligned, and a missing PUK counts as 0. The second is when the store says locked but the
    /// database state of the PIN lock, or of an existing PUK lock, is unlocked. With no PukLock,
    /// the nullable comparison is null == false, which is false, so only the PIN state decides.
    /// Fewer attempts in the store than in the database is not flagged.
    /// </summary>
    private bool isMisaligned(KeyStorePartition partition, KeyStorePartitionLockStatus status)
    {
        return status.FailedAttempts > partition.PinLock.FailedAttempts + (partition.PukLock?.FailedAttempts ?? 0)
            || (
                status.IsLocked
                && (
                    partition.PinLock.GetState(timeProvider, certificateManagementConfig.Value.PinAuth).IsLocked == false
                    || partition.PukLock?.GetState(timeProvider, certificateManagementConfig.Value.PukAuth).IsLocked == false
                )
            );
    }

    /// <summary>
    /// Creates or overwrites the file at outputPath and writes one CSV record per result, formatted
    /// with the configured default culture. The false argument keeps CsvWriter from leaving the
    /// stream writer open, and the using declarations flush and close all three writers when the
    /// method returns.
    /// </summary>
    private void writeResults()
    {
        using FileStream fileStream = File.Create(outputPath);
        using StreamWriter streamWriter = new StreamWriter(fileStream, Encoding);
        using CsvWriter csvWriter = new CsvWriter(streamWriter, generalConfig.Value.GetDefaultCultureInfo(), false);

        csvWriter.WriteRecords(results);

        Console.WriteLine("");
        Console.WriteLine("Results written to " + outputPath);
    }

    private void printSummaryOutput()
    {
        Console.WriteLine("");
        // Header widths match the padding below: 38 characters for the GUID, 20 for the name, 10
        // for booleans, and 12 right-aligned for counts. Counts use N0, so 1234 prints with the
        // current culture's group separator. Values longer than their width are not truncated and
        // shift later columns right.
        Console.WriteLine("PartitionId                            | PartitionName        | Locked     | Attempts     | Pin Locked | Pin Attempts | Puk Locked | Puk Attempts");
        Console.WriteLine("-------------------------------------- | -------------------- | ---------- | ------------ | ---------- | ------------ | ---------- | ------------");

        foreach (CheckResult res in results)
        {
            Console.WriteLine(string.Join(" | ",
            [
                res.PartitionId.ToString().PadRight(38),
                res.PartitionName.ToString().PadRight(20),
                res.ActualLockStatus.ToString().PadRight(10),
                res.ActualFailedAttempts.ToString("N0").PadLeft(12),
                res.AmpliaPinLockStatus.ToString().PadRight(10),
                res.AmpliaPinFailedAttempts.ToString("N0").PadLeft(12),
                res.AmpliaPukLockStatus.ToString().PadRight(10),
                res.AmpliaPukFailedAttempts.ToString("N0").PadLeft(12),
            ]));
        }
    }

    /// <summary>
    /// Records both sides at the moment of the call. The database PIN and PUK lock states are
    /// evaluated through timeProvider with the PinAuth and PukAuth settings. A partition without a
    /// PUK lock is recorded as unlocked with 0 attempts.
    /// </summary>
    private void addResult(KeyStorePartition partition, KeyStorePartitionLockStatus lockStatus)
    {
        results.Add(new CheckResult(partition.Id, partition.Name,
            lockStatus.IsLocked, lockStatus.FailedAttempts,
            partition.PinLock.GetState(timeProvider, certificateManagementConfig.Value.PinAuth).IsLocked, partition.PinLock.FailedAttempts,
            partition.PukLock?.GetState(timeProvider, certificateManagementConfig.Value.PukAuth).IsLocked ?? false, partition.PukLock?.FailedAttempts ?? 0));
    }

    private void parseArgs(List<string> args)
    {
        // Options are consumed in order, and value-taking options dequeue their value immediately,
        // so an option left without a value at the end throws. Repeating a value option keeps the
        // last value. DateTimeOffset.Parse throws on text it cannot read.
        Queue<string> queue = new Queue<string>(args);
        string nextArg;

        while (queue.TryDequeue(out nextArg))
        {
            switch (nextArg)
            {
                case "--scan":
                    setMode(Modes.ScanPartitions);
                    break;
                case "--partition":
                    setMode(Modes.CheckPartition);
                    // setMode runs before the name is read, so a second --partition or a mix with
                    // --scan fails on the mode check.
                    if (!queue.TryDequeue(out string partitionName))
                    {
                        throw new Exception("Expected a partition name after --partition option");
                    }
                    this.partitionName = partitionName;
                    break;
                case "--created-before":
                    if (!queue.TryDequeue(out string beforeValue))
                    {
                        throw new Exception("Expected an argument after --created-before option");
                    }
                    createdBefore = DateTimeOffset.Parse(beforeValue);
                    break;
                case "--created-after":
                    if (!queue.TryDequeue(out string afterValue))
                    {
                        throw new Exception("Expected an argument after --created-after option");
                    }
                    createdAfter = DateTimeOffset.Parse(afterValue);
                    break;
                case "--output-summary":
                    outputSummary = true;
                    break;
                case "--output-path":
                    if (!queue.TryDequeue(out string outputPathValue))
                    {
                        throw new Exception("Expected an argument after --output-path option");
                    }
                    outputPath = outputPathValue;
                    break;
                default:
                    throw new Exception("Invalid argument: '" + nextArg + "'");
            }
        }
    }

    /// <summary>
    /// Allows the mode to be set only once, which makes --scan and --partition mutually exclusive
    /// regardless of their order.
    /// </summary>
    private void setMode(Modes mode)
    {
        if (this.mode != Modes.Unset)
        {
            throw new Exception("Only one of --scan or --partition can be passed");
        }

        this.mode = mode;
    }

    private enum Modes
    {
        Unset,
        ScanPartitions,
        CheckPartition,
    }

    private record CheckResult(Guid PartitionId, string PartitionName,
        bool ActualLockStatus, int ActualFailedAttempts,
        bool AmpliaPinLockStatus, int AmpliaPinFailedAttempts,
        bool AmpliaPukLockStatus, int AmpliaPukFailedAttempts);
}
