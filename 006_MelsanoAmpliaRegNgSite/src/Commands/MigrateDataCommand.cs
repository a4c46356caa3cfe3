/*
 * Parses --to and an optional --batchsize, then enqueues a Hangfire IDataMigrationJob for version
 * 2. Any other version throws NotImplementedException. The command returns once the job is queued;
 * the migration itself runs in the background job.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.Spa.Engine.Commands;
using Hangfire;

namespace Melsano.AmpliaRegNg.Site.Commands;

[Command("migrate-data", "Migrate data, required args --to X, optional args --batchsize Y")]
public class MigrateDataCommand : ICommand
{
    private readonly IBackgroundJobClient backgroundJobClient;
    /// <summary>
    /// Default of 100, replaced by --batchsize. Args are parsed before the job is enqueued, so the
    /// enqueued call captures the parsed value.
    /// </summary>
    private int batchSize = 100;

    public MigrateDataCommand(IBackgroundJobClient backgroundJobClient)
    {
        this.backgroundJobClient = backgroundJobClient;
    }

    public Task RunAsync(List<string> args)
    {
        // The arguments must be parsed first, because parsing also sets batchSize.
        var version = consumeArgsAndGetVersion(args);

        if (version == 2)
            migrateDataToV2();
        else
            throw new NotImplementedException($"Migration to version {version} is not implemented");

        return Task.CompletedTask;
    }

    private void migrateDataToV2()
    {
        // Hangfire records the call's argument values when the job is enqueued.
        // JobCancellationToken.Null is replaced by a real token when the job runs.
        var jobId = backgroundJobClient.Enqueue<IDataMigrationJob>(
            j => j.RunAsync(2, batchSize, JobCancellationToken.Null));

        Console.WriteLine($"Job {jobId} enqueued to migrate data to version 2");
    }

    private int consumeArgsAndGetVersion(List<string> args)
    {
        int? version = null;
        for (int i = 0; i < args.Count; i++)
        {
            // Flags are case-insensitive and unknown arguments are skipped. For example, "--TO 2
            // --batchsize 500" gives version 2 and a batch size of 500. Any integer, including
            // zero or a negative one, is accepted for --batchsize.
            switch (args[i].ToLower())
            {
                case "--to":
                    if (i + 1 < args.Count && int.TryParse(args[i + 1], out int targetVersion))
                    {
                        version = targetVersion;
                        i++;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid argument for --to");
                    }

                    break;
                case "--batchsize":
                    if (i + 1 < args.Count && int.TryParse(args[i + 1], out int n))
                    {
                        batchSize = n;
                        i++;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid argument for --batchsize");
                    }

                    break;
            }
        }

        if (version == null)
            throw new ArgumentException("Args --to X are required");

        int maxVersion = 2;
        int minVersion = 2;
        if (minVersion < 2 || maxVersion > 2)
            throw new ArgumentOutOfRangeException($"--to must be between {minVersion} and {maxVersion}");

        Console.WriteLine($"Migrating to version {version}");

        return version.Value;
    }
}
