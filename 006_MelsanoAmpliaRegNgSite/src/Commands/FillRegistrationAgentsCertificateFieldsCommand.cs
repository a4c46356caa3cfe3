/*
 * Fills the certificate issuer common name and serial number for registration agents that have a
 * stored certificate but neither field set. RunAsync reads the optional flags into the
 * logFrequency and batchSize fields. It then runs a loop that queries pending agents in Id order,
 * loads each certificate from blob storage, sets the two fields and saves each agent on its own.
 * Failed agents are detached and counted, and that count is how many rows each new query skips. A
 * summary is printed when a query returns no rows.
 */
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;
using PhoneNumbers;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Registers the command under this name, with a help text naming its two optional flags.
/// </summary>
[Command("fill-registration-agents-certificate-fields-command",
        """
        Fill registration agents certificate fields command, optional args --batchsize X --logfrequency Y
        """)]

public class FillRegistrationAgentsCertificateFieldsCommand : ICommand
{
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;

    /// <summary>
    /// Progress is logged for every Nth processed agent, and 0 turns progress lines off.
    /// </summary>
    private int logFrequency = 1;
    /// <summary>
    /// Rows fetched per query; consumeArgs accepts only values above 0.
    /// </summary>
    private int batchSize = 100;

    public FillRegistrationAgentsCertificateFieldsCommand(AppDbContext dbContext, BlobStorage blobStorage)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
    }

    public async Task RunAsync(List<string> args)
    {
        if (args.Any())
        {
            consumeArgs(args);
        }
        await fillCertificateDataAsync();
    }

    private async Task fillCertificateDataAsync()
    {
        int generatedCount = 0;
        int errorCount = 0;

        // Counted once before the loop, so the total shown in progress lines stays fixed while
        // rows are filled.
        var totalPending = await getCountAsync();
        Console.WriteLine($"Found {totalPending} registartion agents without cerificate data");

        var startTime = DateTime.UtcNow;
        int processed = 0;
        List<RegistrationAgent> batch;

        do
        {

            // A saved agent leaves the filter once its serial number is non-empty. Failed agents
            // keep matching and have Ids below every unprocessed row, so skipping errorCount rows
            // passes over exactly the failures. For example, with a batch of 100 and 3 failures,
            // the next query skips 3 rows and reads the next 100 unprocessed ones.
            batch = await getQuery()
                .OrderBy(ra => ra.Id)
                .Skip(errorCount)
                .Take(batchSize)
                .ToListAsync();

            foreach (var ra in batch)
            {
                // Failures are counted too, so index can exceed the number of updated agents.
                var index = ++processed;

                try
                {
                    logIfFrequency(index, $"({index}/{totalPending}) Processing certificate data for Registartion agents {ra.Id}...");

                    // The query filter requires CertificateBlobId to have a value, so the
                    // null-forgiving access holds here.
                    var certData = await blobStorage.GetAsync(BlobStorageFolders.RegistrationAgentsCertificates, ra.CertificateBlobId!.Value);

                    using var certificate = X509CertificateLoader.LoadCertificate(certData);

                    var issuer = certificate.Issuer;

                    // Takes the first comma-separated part of the issuer that starts with CN=
                    // after trimming, and removes that prefix. For example, "CN=Sample CA, O=Org"
                    // gives "Sample CA". If there is no CN part, the result is null.
                    var issuerCommonName = issuer
                        .Split(',')
                        .FirstOrDefault(p => p.TrimStart().StartsWith("CN="))?
                        .TrimStart()
                        .Substring(3);

                    ra.CertificateIssuerCommonName = issuerCommonName;
                    ra.CertificateSerialNumber = certificate.SerialNumber;

                    // Saving after each agent keeps the earlier agents saved when a later one
                    // fails.
                    await dbContext.SaveChangesAsync();

                    generatedCount++;

                    logIfFrequency(index, $"({index}/{totalPending}) Processed certificate data for Registartion agents {ra.Id}!");
                }
                catch (Exception ex)
                {
                    errorCount++;

                    // Detaching drops any unsaved edits on this agent, so a later SaveChangesAsync
                    // for another agent does not write them.
                    dbContext.Entry(ra).State = EntityState.Detached;

                    Console.WriteLine($"({index}) Error processing certificate data for {ra.Id}: {ex.Message}");
                }
            }
        }
        while (batch.Any());

        var timeElapsed = DateTime.UtcNow - startTime;
        Console.WriteLine();
        Console.WriteLine("Data filling completed");
        Console.WriteLine($"Total registartion agents updated: {generatedCount}");
        Console.WriteLine($"Errors: {errorCount}");
        Console.WriteLine($"Time elapsed: {timeElapsed:g}");
    }

    private void logIfFrequency(int index, string log)
    {
        // Index starts at 1 because processed is pre-incremented. With logFrequency 10, lines are
        // printed for 10, 20, 30 and so on.
        if (logFrequency > 0 && (index % logFrequency) == 0)
        {
            Console.WriteLine(log);
        }
    }

    private IQueryable<RegistrationAgent> getQuery()
    {
        // An agent is pending only when it has a certificate blob and both fields are null or
        // empty, so filling either field removes it.
        return dbContext.RegistrationAgents
            .Where(ra => ra.CertificateBlobId.HasValue && string.IsNullOrEmpty(ra.CertificateIssuerCommonName) && string.IsNullOrEmpty(ra.CertificateSerialNumber));
    }

    private Task<int> getCountAsync()
    {
        return getQuery().CountAsync();
    }
    /// <summary>
    /// Flags match case-insensitively, and unknown tokens are passed over. A valid flag takes the
    /// next token as its value, and the extra i++ skips that token. A missing, non-numeric or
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
