/*
 * Imports a semicolon-separated CSV of PEP records from blob storage and replaces the stored PEP
 * set with it, recording the outcome on the import row. RunAsync passes the import id to the base
 * job runner, which calls runAsync with a cancellation token. runAsync skips imports that are no
 * longer Pending or Processing, fails the import when the repository reports a completed import
 * after it, and otherwise marks it started. It then parses the file and writes the result. Parse
 * failures and unexpected exceptions end with a failure status on the import; cancellation is
 * rethrown.
 */
using CsvHelper;
using CsvHelper.Configuration;
using Hangfire;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Classes.Csv;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Text;

namespace Melsano.AmpliaRegNg.Site.Jobs;


public class PepImportJob : BaseJob, IPepImportJob
{
    /// <summary>
    /// A null Failure means Peps is ready to import; FailedRows is filled only for
    /// ValueExceedsMaxLength.
    /// </summary>
    private record ParseResult (
        HashSet<(string cpf, string name)> Peps,
        PepImportFailures? Failure = null,
        List<int>? FailedRows = null
    );


    public PepImportJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator, PepRepository pepRepository,
        BlobStorage blobStorage, ITimeProvider timeProvider, AppDbContext dbContext) : base(loggerFactory, executionLocator)
    {
        this.pepRepository = pepRepository;
        this.blobStorage = blobStorage;
        this.timeProvider = timeProvider;
        this.dbContext = dbContext;
    }


    private readonly PepRepository pepRepository;
    private readonly BlobStorage blobStorage;
    private readonly ITimeProvider timeProvider;
    private readonly AppDbContext dbContext;


    public Task RunAsync(Guid pepImportId, IJobCancellationToken jct)
    {
        return base.RunAsync(pepImportId.ToString(), jct, ct => runAsync(pepImportId, ct), true);
    }


    private async Task runAsync(Guid importId, CancellationToken ct)
    {
        var pepImport = await pepRepository.SelectRequiredImportByIdAsync(importId);

        // Processing is accepted as well as Pending, so a run that stopped after Start can be run
        // again.
        if (pepImport.Status != PepImportStatus.Pending && pepImport.Status != PepImportStatus.Processing)
        {
            Logger.LogWarning("PEP import {ImportId} has already been processed (status {Status})", importId, pepImport.Status);
            return;
        }

        // When a later completed import exists, the PEP data is left untouched and only the
        // ConcurrentImport failure is saved.
        var overlaps = await pepRepository.HasCompletedImportAfterAsync(pepImport, ct);
        if (overlaps)
        {
            pepImport.Fail(timeProvider.Now, PepImportFailures.ConcurrentImport);
            await dbContext.SaveChangesAsync(ct);
            return;
        }

        pepImport.Start();
        // Start is saved before the transaction, so the Processing status persists even if the
        // import later fails.
        await dbContext.SaveChangesAsync(ct);

        try
        {
            // 1. Getting the file to start importing the PEPS
            var csvContent = await blobStorage.GetAsync(BlobStorageFolders.Pep, pepImport.FileId.ToString());


            // 2. Parse the CSV content
            var result = await parseCsvAsync(csvContent);

            if (result.Failure != null)
            {
                pepImport.Fail(timeProvider.Now, result.Failure.Value, result.FailedRows);
                await dbContext.SaveChangesAsync(ct);
                return;
            }


            // 3. Doing full import (replacing all old Peps)
            using (var transaction = await dbContext.Database.BeginTransactionAsync(ct))
            {
                // The replacement and the Complete status commit together; an exception before
                // CommitAsync disposes the transaction uncommitted, which rolls it back and keeps
                // the old PEPs.
                await pepRepository.ReplaceAllAsync(result.Peps, ct);


                // 4. Marking as done
                pepImport.Complete(timeProvider.Now);

                await dbContext.SaveChangesAsync(ct);
                await transaction.CommitAsync(ct);
            }

        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error processing PEP import {ImportId}", importId);

            // Clearing the tracker discards pending changes from the failed attempt, so the
            // reloaded import's SaveChanges writes only the failure status.
            dbContext.ChangeTracker.Clear();
            pepImport = await pepRepository.SelectRequiredImportByIdAsync(importId);
            pepImport.Fail(timeProvider.Now, PepImportFailures.InternalError);
            await dbContext.SaveChangesAsync();
        }
    }





    private static async Task<ParseResult> parseCsvAsync(byte[] csvContent)
    {
        // Duplicate (cpf, name) pairs after normalisation collapse into one entry.
        var peps = new HashSet<(string, string)>();
        var rowsExceedingMaxLength = new List<int>();

        try
        {
            using var stream = new MemoryStream(csvContent);
            using var reader = new StreamReader(stream, Encoding.Latin1);

            // With these handlers set to null, missing fields and bad quoting do not raise errors.
            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { Delimiter = ";", MissingFieldFound = null, BadDataFound = null };
            using var csv = new CsvReader(reader, config);

            await foreach (var record in csv.GetRecordsAsync<PepCsvModel>())
            {
                // Rows with a blank CPF or name are skipped without being reported.
                if (!string.IsNullOrWhiteSpace(record.Cpf) && !string.IsNullOrWhiteSpace(record.Name))
                {
                    // For example, " 123.456.789-09 " becomes "12345678909", which is exactly 11
                    // characters and passes the check below.
                    var cpf = record.Cpf.Trim().Replace(".", "").Replace("-", "");
                    var name = record.Name.DbNormalizeName();

                    if (cpf.Length > 11 || name.Length > 200)
                    {
                        // Every over-long row is collected before failing, so all offending row
                        // numbers are reported together.
                        rowsExceedingMaxLength.Add(csv.Parser.Row);
                        continue;
                    }

                    peps.Add((cpf, name));
                }
            }
        }
        catch (HeaderValidationException)
        {
            return new ParseResult(peps, PepImportFailures.FileStructure);
        }
        catch (CsvHelperException)
        {
            return new ParseResult(peps, PepImportFailures.FileUnknownError);
        }

        // This check runs before the empty check, so a file whose only non-blank rows are too long
        // reports ValueExceedsMaxLength rather than NoValidRows.
        if (rowsExceedingMaxLength.Count > 0)
        {
            return new ParseResult(peps, PepImportFailures.ValueExceedsMaxLength, rowsExceedingMaxLength);
        }

        if (peps.Count == 0)
        {
            return new ParseResult(peps, PepImportFailures.NoValidRows);
        }

        return new ParseResult(peps);
    }

}
