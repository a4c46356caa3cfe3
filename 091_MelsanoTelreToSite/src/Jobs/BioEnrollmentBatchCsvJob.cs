/*
 * Builds a CSV report of a bio enrollment batch's entries in a background job and writes it to
 * blob storage. Enqueue schedules RunAsync, which hands runAsync to the base job runner. runAsync
 * loads the batch, gives the report a new blob id and date, and opens a blob stream named by that
 * id. writeCsvAsync fills the stream with a localized header row and then one row per entry, built
 * with formatFailure and fortmatBytesLength. The batch is saved, with its report job id cleared,
 * only after the CSV is written.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Hangfire;
using Melsano.Abstractions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Bio;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Services.Bio;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using RT.Comb;
using System.Globalization;
using System.Reflection;
using System.Text;
using SS = Melsano.TelreTo.Site.Services;

namespace Melsano.TelreTo.Site.Jobs;

public class BioEnrollmentBatchCsvJob : BaseJob
{
    private readonly ITimeProvider timeProvider;
    private readonly ICombProvider combProvider;
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly IStringLocalizer<BioEnrollmentBatchCsvJob> localizer;
    private readonly BioEnrollmentBatchesRepository repository;

    public BioEnrollmentBatchCsvJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        ITimeProvider timeProvider,
        ICombProvider combProvider,
        AppDbContext dbContext,
        BlobStorage blobStorage,
        IStringLocalizer<BioEnrollmentBatchCsvJob> stringLocalizer,
        BioEnrollmentBatchesRepository repository) : base(loggerFactory, executionLocator)
    {
        this.timeProvider = timeProvider;
        this.combProvider = combProvider;
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.localizer = stringLocalizer;
        this.repository = repository;
    }

    /// <summary>
    /// Returns the Hangfire job id; JobCancellationToken.Null is a placeholder that Hangfire
    /// replaces with the real token when the job runs.
    /// </summary>
    public static string Enqueue(Guid batchId) =>
        BackgroundJob.Enqueue<BioEnrollmentBatchCsvJob>(j => j.RunAsync(batchId, JobCancellationToken.Null));

    [CustomDisableConcurrentExecution(1, DistinguishByArguments = true)]
    public Task RunAsync(Guid batchId, IJobCancellationToken jct) =>
        RunAsync(
            loggingScopeId: $"{batchId}",
            jct,
            ct => this.runAsync(batchId, ct),
            unhandledExceptionSwallowed: true
        );

    private async Task runAsync(Guid batchId, CancellationToken ct)
    {
        // A missing batch throws, so no blob is opened for an unknown id.
        BioEnrollmentBatch batch = await this.repository.GetByIdAsync(batchId, ct) ??
            throw new InvalidOperationException($"{nameof(BioEnrollmentBatch)} not found: {batchId}");

        batch.CsvReportBlobId = this.combProvider.Create();
        batch.CsvReportBlobDate = this.timeProvider.Now;

        using var outStream = await this.blobStorage.OpenWriteAsync(
            BlobStorageFolders.BioEnrollmentBatchReports,
            batch.CsvReportBlobId.ToString()
        );

        // writeCsvAsync disposes its writers, which closes outStream, so the blob is complete
        // before the batch is saved; if writing throws, SaveChangesAsync is not reached and this
        // run saves neither the new blob id and date nor the cleared job id.
        await this.writeCsvAsync(batch, outStream, ct);

        batch.CsvReportJobId = null;
        await this.dbContext.SaveChangesAsync(ct);
    }

    private async Task writeCsvAsync(BioEnrollmentBatch batch, Stream outStream, CancellationToken ct)
    {
        // Disposal runs in reverse order: csv flushes into writer, then writer flushes and closes
        // outStream, since neither is told to leave its stream open.
        using var writer = new StreamWriter(outStream, Encoding.UTF8);
        using var csv = new CsvWriter(writer, CultureInfo.CurrentCulture, leaveOpen: false);

        // AsNoTracking keeps the streamed entries out of the change tracker, so the later
        // SaveChangesAsync does not pick them up; ordering by Id gives a stable row order.
        var entriesSource = this.dbContext.BioEnrollmentBatchEntries
            .AsNoTracking()
            .Where(e => e.BatchId == batch.Id)
            .Include(e => e.Failure)
            .Include(e => e.Enrollment)
            .Include(e => e.Batch)
            .OrderBy(e => e.Id);

        // write header
        foreach (PropertyInfo pi in typeof(BioEnrollmentBatchCsvEntry).GetProperties())
        {
            // Header cells are the localized property names; a name with no translation is written
            // as the name itself.
            csv.WriteField(this.localizer[pi.Name ?? ""]);
        }
        csv.NextRecord();

        // write entries
        await foreach (BioEnrollmentBatchEntry e in entriesSource.AsAsyncEnumerable().WithCancellation(ct))
        {
            // The ?? binds before the conditional, so an entry with no enrollment, or with a null
            // Success, shows the localized "No".
            csv.WriteRecord(new BioEnrollmentBatchCsvEntry
            {
                Path = e.Path,
                Length = fortmatBytesLength(e.Length),
                DateModified = e.DateModified.ToString("O"),
                SubjectIdentifier = e.SubjectIdentifier,
                Success = e.Enrollment?.Success ?? false
                    ? this.localizer["Yes"]
                    : this.localizer["No"],
                Failure = this.formatFailure(e),
                DateProcessed = e.DateProcessed?.ToString("O")
            });
            csv.NextRecord();
        }
    }

    private string? formatFailure(BioEnrollmentBatchEntry entry)
    {
        // An entry with no failure gets an empty cell.
        if (entry.Failure is null) return null;

        string failure = this.localizer[entry.Failure.Failure.ToString()];

        // Only EnrollmentFailed gets the enrollment's own failure appended, giving "localized
        // EnrollmentFailed: localized enrollment failure"; any other failure shows only its own
        // name.
        if (entry.Failure.Failure == BioEnrollmentBatchEntryFailures.EnrollmentFailed &&
            entry.Enrollment?.Failure is not null)
        {
            failure += ": ";
            failure += this.localizer[entry.Enrollment.Failure.ToString()];
        }

        return failure;
    }

    /// <summary>
    /// Rounds up to whole KiB: 1500 bytes gives 1500 / 1024 ≈ 1.46, ceiling 2, so "2 KiB"; 0 gives
    /// "0 KiB" and 1024 gives "1 KiB".
    /// </summary>
    private static string fortmatBytesLength(long length) => $"{Math.Ceiling(length / 1024.0):F0} KiB";
}
