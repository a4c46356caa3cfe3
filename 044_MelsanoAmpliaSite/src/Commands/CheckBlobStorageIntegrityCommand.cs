/*
 * Runs a storage integrity check that compares stored blobs with the lengths and digests or
 * checksums recorded in the database. It covers CA certificates, latest CRLs, key CSRs,
 * certificates, managed certificates and, on request, the CRL archive. RunAsync first reads the
 * arguments into instance fields, then runs each category walker in turn. Each walker calls
 * checkBlobAsync once per row, and each call appends a CheckResult to the shared results list.
 * After all checks the list is printed as a summary table and written as a delimited file to blob
 * storage; if any entry is an Error, a warning is logged and the admin is emailed.
 */
using Melsano.Abstractions;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Commons.EmailSender;
using Melsano.Spa.Engine.Commands;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Commands;

[Command("check-blobs", "Runs a complete blob storage integrity check")]
public class CheckBlobStorageIntegrityCommand : ICommand
{
    private const BlobStorageFolders ResultsBlobFolder = BlobStorageFolders.BlobIntegrityCheckResults;

    /// <summary>
    /// Shared accumulator holding one entry per checkBlobAsync call, in check order; the summary,
    /// the results file and the error count all read it.
    /// </summary>
    private readonly List<CheckResult> results = [];
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<AppGeneralConfig> appConfig;
    private readonly IEmailSender emailSender;
    private readonly ILogger<CheckBlobStorageIntegrityCommand> logger;
    private readonly ITimeProvider timeProvider;

    /// <summary>
    /// Fixed once at the start of RunAsync so the log, the email and the results file name all
    /// refer to the same moment.
    /// </summary>
    private DateTimeOffset reportDate;
    /// <summary>
    /// Built from the UTC time as yyyy-MM-dd-HHmmss.csv, so it has one-second resolution.
    /// </summary>
    private string reportBlobName;
    /// <summary>
    /// When true, each blob is fully downloaded and its digest computed locally; otherwise only the
    /// length and checksum from storage metadata are compared.
    /// </summary>
    private bool downloadBlobs;
    private bool checkCrlArchive;
    /// <summary>
    /// Null means no date filter; otherwise categories with a date only check entries at or after
    /// this moment.
    /// </summary>
    private DateTimeOffset? since;

    public CheckBlobStorageIntegrityCommand(
        AppDbContext dbContext,
        BlobStorage blobStorage,
        IOptions<GeneralConfig> generalConfig,
        IOptions<AppGeneralConfig> appConfig,
        IEmailSender emailSender,
        ILogger<CheckBlobStorageIntegrityCommand> logger,
        ITimeProvider timeProvider)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.generalConfig = generalConfig;
        this.appConfig = appConfig;
        this.emailSender = emailSender;
        this.logger = logger;
        this.timeProvider = timeProvider;
    }

    public async Task RunAsync(List<string> args)
    {
        // Held until the method returns, so the default culture is in effect for all the output
        // below and for the results file.
        using var cultureContext = generalConfig.Value.GetDefaultCultureInfo().CreateContext();

        reportDate = timeProvider.Now;
        reportBlobName = $"{reportDate.UtcDateTime:yyyy-MM-dd-HHmmss}.csv";

        // Must run before the checks because the walkers read downloadBlobs, checkCrlArchive and
        // since.
        parseArgs(args);

        Console.WriteLine("# Performing blob storage integrity check");
        Console.WriteLine();
        Console.WriteLine($"- Download blobs    : {downloadBlobs}");
        Console.WriteLine($"- Check CRL archive : {checkCrlArchive}");
        Console.WriteLine($"- Since             : {since}");
        Console.WriteLine();

        var checkStopwatch = System.Diagnostics.Stopwatch.StartNew();

        Console.WriteLine("## Checking CAs ...");
        await checkCAsAsync();

        Console.WriteLine("## Checking keys ...");
        await checkKeysAsync();

        Console.WriteLine("## Checking certificates ...");
        await checkCertificatesAsync();

        Console.WriteLine("## Checking managed certificates ...");
        await checkManagedCertificatesAsync();

        if (checkCrlArchive)
        {
            Console.WriteLine("## Checking CRL archive ...");
            await checkCrlArchiveAsync();
        }

        // Taken before the summary and file writing, so the reported duration covers only the
        // checks.
        TimeSpan checkDuration = checkStopwatch.Elapsed;

        Console.WriteLine($"# Blob storage integrity check completed in {checkDuration}");

        outputSummary();

        Console.Write($"Saving results to {ResultsBlobFolder}/{reportBlobName} ... ");
        // Saved before the admin is notified because the email names this file.
        await writeResultsAsync();
        Console.WriteLine("Done.");

        // Send report email to admin
        
        if (results.Any(r => r.Outcome == CheckOutcomes.Error))
        {
            logger.LogWarning(EventIds.BlobStorageIntegrityCheckFailed,
                "The blob storage integrity check started on {ReportDate} checked {CheckCount} blobs in {CheckDuration} and encountered {ErrorCount} errors. More information can be found on {ResultsBlobName}",
                reportDate, results.Count, checkDuration, results.Count(r => r.Outcome == CheckOutcomes.Error), reportBlobName);

            await notifyAdminAsync();
        }
        else
        {
            logger.LogInformation("The blob storage integrity check started on {ReportDate} checked {CheckCount} blobs in {CheckDuration} and encountered no errors. More information can be found on {ResultsBlobName}", reportDate, results.Count, checkDuration, reportBlobName);
        }
    }

    /// <summary>
    /// The queue lets --since consume the token after it as its value. Any unknown token throws,
    /// which stops the command before any check runs. A repeated --since keeps the last value.
    /// </summary>
    private void parseArgs(List<string> args)
    {
        var argsQueue = new Queue<string>(args);

        while (argsQueue.TryDequeue(out var arg))
        {
            switch (arg)
            {
                case "--download":
                    downloadBlobs = true;
                    break;
                case "--crl-archive":
                    checkCrlArchive = true;
                    break;
                case "--since":
                    if (!argsQueue.TryDequeue(out var sinceArg))
                        throw new Exception($"Expected argument after --since option");
                    since = DateTimeOffset.Parse(sinceArg);
                    break;
                default:
                    throw new Exception($"Invalid argument: '{arg}'");
            }
        }
    }

    private async Task checkCAsAsync()
    {
        // Include loads LatestCrl in the same query so the navigation property is filled. Each
        // CA's own certificate is checked regardless of since; since filters only its latest CRL.
        await foreach (var ca in dbContext.CAs.Include(ca => ca.LatestCrl).AsAsyncEnumerable())
        {
            await checkBlobAsync(CheckCategories.CAs, ca.Id.ToString(), null, BlobStorageFolders.CACertificates, ca.Id.ToString(), ca.ContentLength, ca.ContentDigest);

            // Latest CRL

            if (ca.LatestCrl != null && (!since.HasValue || ca.LatestCrl.DateIssued >= since.Value))
            {
                // Backup archived CRL

                await checkBlobAsync(CheckCategories.LatestCrls, ca.LatestCrl.Id.ToString(), ca.LatestCrl.DateIssued, BlobStorageFolders.Crls, $"{ca.Id}/{ca.LatestCrl.Number:D6}", ca.LatestCrl.ContentLength, ca.LatestCrl.ContentChecksum);

                // The same CRL is also expected as the published copy named after the CA's
                // repository, checked against the same length and checksum as the archived copy.
                // The archived name pads the number to six digits, so CRL 42 of a CA is stored as
                // {caId}/000042.
                await checkBlobAsync(CheckCategories.LatestCrls, ca.LatestCrl.Id.ToString(), ca.LatestCrl.DateIssued, BlobStorageFolders.LatestCrls, $"{ca.RepositoryName}", ca.LatestCrl.ContentLength, ca.LatestCrl.ContentChecksum);
            }
        }
    }

    private async Task checkKeysAsync()
    {
        // Keys w/ a CSR

        var keys = dbContext.Keys
            .Where(k => k.CsrLength.HasValue);

        // Only keys with a recorded CSR length are read, so the null-forgiving CsrLength!.Value
        // below always has a value; keys are not filtered by since.
        await foreach (var key in keys.AsAsyncEnumerable())
        {
            await checkBlobAsync(CheckCategories.KeyCsrs, key.Id.ToString(), null, BlobStorageFolders.KeyCsrs, $"{key.Id}", key.CsrLength!.Value, key.CsrChecksum);
        }
    }

    private async Task checkCertificatesAsync()
    {
        // Certificates

        var certificates = dbContext.Certificates.AsQueryable();
        if (since.HasValue)
        {
            // since is converted to a UTC DateTime so it can be compared with the UTC column in
            // the query; the bound is inclusive.
            certificates = certificates.Where(c => c.DateIssuedUtc >= since.Value.UtcDateTime);
        }
        await foreach (var certificate in certificates.AsAsyncEnumerable())
        {
            await checkBlobAsync(CheckCategories.Certificates, certificate.Id.ToString(), certificate.DateIssued, BlobStorageFolders.Certificates, $"{certificate.Id}", certificate.ContentLength, certificate.ContentDigest);
        }
    }

    private async Task checkManagedCertificatesAsync()
    {
        // Managed certificates

        var certificates = dbContext.ManagedCertificates
            .Where(mc => mc.CertificateId == null);
        if (since.HasValue)
        {
            certificates = certificates.Where(mc => mc.DateCreatedUtc >= since.Value.UtcDateTime);
        }
        await foreach (var certificate in certificates.AsAsyncEnumerable())
        {
            // No expected length or digest is passed, so this only confirms that the blob's data
            // or info can be fetched; any exception from storage is recorded as an Error.
            await checkBlobAsync(CheckCategories.ManagedCertificates, certificate.Id.ToString(), certificate.DateCreated, BlobStorageFolders.ManagedCertificates, $"{certificate.Id}");
        }
    }

    private async Task checkCrlArchiveAsync()
    {
        // CRL archive

        var crls = dbContext.Crls
            .OrderByDescending(crl => crl.Id)
            .AsQueryable();

        // Rows arrive by descending Id, and the since test is done here rather than in the query.
        await foreach (var crl in crls.AsAsyncEnumerable())
        {
            if (since.HasValue && crl.DateIssued < since.Value)
            {
                // Stops at the first CRL issued before since; later rows in Id order are not
                // checked even if their issue date is after since.
                break;
            }

            await checkBlobAsync(CheckCategories.CrlArchive, crl.Id.ToString(), crl.DateIssued, BlobStorageFolders.Crls, $"{crl.CAId}/{crl.Number:D6}", crl.ContentLength, crl.ContentChecksum);
        }
    }

    /// <summary>
    /// Checks one blob and records exactly one result. A null expectedLength skips the length test,
    /// and a null or empty expected digest skips the content test.
    /// </summary>
    private async Task checkBlobAsync(CheckCategories category, string entityId, DateTimeOffset? blobDate, BlobStorageFolders blobFolder, string blobName, int? expectedLength = null, string? expectedDigestOrChecksum = null)
    {
        Console.Write($"{blobFolder.ToString().ToLower()}/{blobName} ... ");

        string? error = null;
        CheckOutcomes outcome;
        try
        {
            long actualLength;
            string? actualDigestOrChecksum;
            // Downloading compares a digest computed by Util.ComputeContentDigest; the metadata
            // path compares whatever checksum storage reports.
            if (downloadBlobs)
            {
                byte[] blobBytes = await blobStorage.GetAsync(blobFolder, blobName);
                actualLength = blobBytes.Length;
                actualDigestOrChecksum = Util.ComputeContentDigest(blobBytes);
            }
            else
            {
                var blobInfo = await blobStorage.GetBlobInfoAsync(blobFolder, blobName);
                actualLength = blobInfo.Length;
                actualDigestOrChecksum = blobInfo.Checksum;
            }

            // Mismatches are raised as exceptions so they take the same Error path as storage
            // failures below.
            if (expectedLength != null && expectedLength != actualLength)
            {
                throw new Exception($"Bad content length (expected: {expectedLength}, actual: {actualLength})");
            }

            // The content test runs only when both values are present and differ; a missing value
            // on either side counts as a pass.
            if (!string.IsNullOrEmpty(expectedDigestOrChecksum) && !string.IsNullOrEmpty(actualDigestOrChecksum) && expectedDigestOrChecksum != actualDigestOrChecksum)
            {
                // Strings of different lengths are treated as not comparable and give
                // Indeterminate; only equal-length strings that differ give an Error. For example,
                // lengths 10 and 12 are Indeterminate, while two 10-character strings that differ
                // are an Error.
                if (actualDigestOrChecksum.Length != expectedDigestOrChecksum.Length)
                {
                    throw new IndeterminateBlobIntegrityException();
                }
                else
                {
                    throw new Exception($"Bad content checksum (expected: {expectedDigestOrChecksum}, actual: {actualDigestOrChecksum})");
                }
            }

            Console.WriteLine("OK");
            outcome = CheckOutcomes.Passed;
        }
        catch (IndeterminateBlobIntegrityException)
        {
            Console.WriteLine($"INDETERMINATE");
            outcome = CheckOutcomes.Indeterminate;
        }
        catch (Exception ex)
        {
            Console.WriteLine($"FAIL - {ex.Message}");
            outcome = CheckOutcomes.Error;
            error = ex.Message;
        }

        results.Add(new CheckResult(category, entityId, blobDate, blobFolder, blobName, outcome, error));
    }

    private void outputSummary()
    {
        Console.WriteLine("");
        Console.WriteLine($"Blob category        | Checked    | Passed     | Indeterm.  | Error     ");
        Console.WriteLine($"-------------------- | ---------- | ---------- | ---------- | ----------");

        // Rows follow the order in which categories first appear in results; a category with no
        // checks gets no row.
        foreach (var group in results.GroupBy(r => r.Category))
        {
            int checkedCount = group.Count();
            int indetrimCount = group.Count(r => r.Outcome == CheckOutcomes.Indeterminate);
            int errorCount = group.Count(r => r.Outcome == CheckOutcomes.Error);
            // Derived rather than counted, e.g. 10 checked with 1 indeterminate and 2 errors gives
            // 7 passed.
            int passedCount = checkedCount - indetrimCount - errorCount;

            string[] parts =
            [
                group.Key.ToString().PadRight(20),
                checkedCount.ToString("N0").PadLeft(10),
                passedCount.ToString("N0").PadLeft(10),
                indetrimCount.ToString("N0").PadLeft(10),
                errorCount.ToString("N0").PadLeft(10)
            ];

            Console.WriteLine(string.Join(" | ", parts));
        }

        Console.WriteLine("");
    }

    private async Task writeResultsAsync()
    {
        // The field delimiter is the current culture's list separator, e.g. "," or ";", so the
        // file's delimiter follows the culture set in RunAsync.
        string lineSeparator = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;

        using Stream outputStream = await blobStorage.OpenWriteAsync(BlobStorageFolders.BlobIntegrityCheckResults, reportBlobName);
        // Disposing the writer at method end flushes the buffered text to the storage stream
        // before the stream itself is disposed.
        using var outputWriter = new StreamWriter(outputStream, Encoding.UTF8);

        outputWriter.WriteLine(string.Join(lineSeparator, "Category", "EntityId", "BlobDate", "BlobFolder", "BlobName", "Outcome", "Error"));

        foreach (var r in results)
        {
            // A null BlobDate writes an empty field; dates are written in UTC using the culture's
            // "G" format.
            outputWriter.WriteLine(string.Join(lineSeparator, r.Category, r.EntityId, r.BlobDate?.UtcDateTime.ToString("G"), r.BlobFolder.ToString().ToLower(), r.BlobName, r.Outcome, r.Error));
        }
    }

    /// <summary>
    /// Called only when at least one Error exists. A missing address just logs and returns, and
    /// send failures are logged and swallowed, so notification never fails the command.
    /// </summary>
    private async Task notifyAdminAsync()
    {
        if (string.IsNullOrEmpty(appConfig.Value.AdminEmailAddress))
        {
            logger.LogInformation("No AdminEmailAddress is configured");
            return;
        }

        Console.Write($"Notifying {appConfig.Value.AdminEmailAddress} ... ");

        try
        {
            // Only Error outcomes are counted; Indeterminate results are not reported as errors.
            int errorCount = results.Count(r => r.Outcome == CheckOutcomes.Error);
            var email = new EmailMessage()
            {
                To = new EmailAddress(appConfig.Value.AdminEmailAddress),
                Body = $"<html><body><p>Dear system administrator,<p><p>The blob storage integrity check started on {reportDate} checked {results.Count:N0} blobs and <b>encountered {errorCount:N0} errors.</b></p><p>More information can be found on {ResultsBlobFolder}/{reportBlobName}</p></body></html>",
                Subject = $"Blob storage integrity check on {reportDate} encountered {errorCount:N0} errors",
                IsBodyHtml = true
            };
            await emailSender.SendAsync(email);
            Console.WriteLine("Done.");
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Failed to notify {AdminEmailAddress} of blob storage integrity check failure", appConfig.Value.AdminEmailAddress);
            Console.WriteLine("FAIL");
        }
    }

    /// <summary>
    /// Marker exception that lets checkBlobAsync route a digest-length mismatch to the
    /// Indeterminate outcome instead of Error.
    /// </summary>
    private class IndeterminateBlobIntegrityException : Exception
    {
        public IndeterminateBlobIntegrityException() : base() { }
    }

    /// <summary>
    /// One row of the results file; Error is null unless Outcome is Error.
    /// </summary>
    private record CheckResult(CheckCategories Category, string EntityId, DateTimeOffset? BlobDate, BlobStorageFolders BlobFolder, string BlobName, CheckOutcomes Outcome, string? Error);

    /// <summary>
    /// Numbering starts at 1; the summary and the results file write the names, not the numbers.
    /// </summary>
    private enum CheckCategories
    {
        CAs = 1,
        LatestCrls = 2,
        KeyCsrs = 3,
        Certificates = 4,
        ManagedCertificates = 5,
        CrlArchive = 6,
    }

    private enum CheckOutcomes
    {
        Passed = 1,
        Indeterminate = 2,
        Error = 3,
    }
}
