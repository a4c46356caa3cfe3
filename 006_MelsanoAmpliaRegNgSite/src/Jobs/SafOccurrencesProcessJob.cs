/*
 * Turns SAF occurrences flagged PendingProcess into database fields by reading each one's stored
 * JSON sync response from blob storage. The job pages through flagged occurrences in ascending Id
 * order, using the last Id seen as a keyset cursor and SafConfig.BatchSyncSize as the page size.
 * For each occurrence it deserializes the blob and copies the photo count, date, contact data,
 * identity document fields and feature rows. It then clears PendingProcess and saves. A Context
 * built once per run holds the photo and identity document types from SafCache and every
 * SafFeatureValue row, and all occurrences share it. The blobs and the PendingProcess flag it
 * consumes are written by SafOccurrencesSyncJob.
 */
using Melsano.Spa.Engine;
using Hangfire;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.SafClient;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using PhoneNumbers;
using RT.Comb;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.AmpliaRegNg.Site.Jobs;

public class SafOccurrencesProcessJob : BaseJob, ISafOccurrencesProcessJob
{
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;
    private readonly ICombProvider combProvider;
    private readonly IOptions<SafConfig> safConfig;
    private readonly SafCache safCache;

    public SafOccurrencesProcessJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        AppDbContext dbContext,
        BlobStorage blobStorage,
        ICombProvider combProvider,
        IOptions<SafConfig> safConfig,
        SafCache safCache
    ) : base(loggerFactory, executionLocator)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
        this.combProvider = combProvider;
        this.safConfig = safConfig;
        this.safCache = safCache;
    }

    public Task RunAsync(IJobCancellationToken jct)
    {
        // Hands the private runAsync to BaseJob.RunAsync as the work to execute.
        return RunAsync(null, jct, runAsync, autoDisableOnError: false);
    }

    private async Task runAsync(CancellationToken ct)
    {
        // Features are included because processOccurrenceAsync clears and refills that collection.
        // This base query is reused for every batch, with an extra Id filter added each time.
        var query = dbContext.SafOccurrences
            .Include(so => so.Features)
            .Where(sro => sro.PendingProcess);
        // Returning here skips the SafCache lookups and the feature load when nothing is pending.
        if (!await query.AnyAsync())
            return;
        // If either SAF type is missing, the whole run stops before any occurrence is touched,
        // because every occurrence needs both codes.
        var context = new Context
        {
            PhotoFeatureType = safCache.GetPhotoFeatureType() ?? throw new Exception("Unable to find photo feature type in SAF cache"),
            IdentityDoc = safCache.GetIdentityDocType() ?? throw new Exception("Unable to find identity document type in SAF cache")
        };
        // All feature values are loaded once and then matched in memory by Code for every
        // characteristic of every occurrence.
        context.Features = await dbContext.SafFeatureValues.ToListAsync();
        // The keyset cursor means each batch asks only for Ids above the last one handled.
        // Occurrences that fail and stay PendingProcess are not fetched again in this run, and the
        // loop ends when a batch comes back empty.
        Guid? lastId = default;
        var batchCount = 0;
        while (true)
        {
            var localQuery = query;
            if (lastId.HasValue)
                localQuery = localQuery.Where(q => q.Id > lastId.Value);
            // Example: with BatchSyncSize 100 and the cursor at Id X, this returns the next 100
            // pending occurrences with Ids above X.
            var occurrencesData = await localQuery
                .OrderBy(q => q.Id)
                .Take(safConfig.Value.BatchSyncSize)
                .ToListAsync(ct);
            var occurrences = occurrencesData;
            if (!occurrences.Any())
                break;
            foreach (var occurrence in occurrences)
            {
                try
                {
                    await processOccurrenceAsync(context, occurrence, ct);
                }
                catch (Exception exc)
                {
                    Logger.LogError(exc, "Error processing SAF occurrence");
                    // After a failure, every added, modified or deleted tracked entity is detached
                    // so its partial changes are not written by the next occurrence's
                    // SaveChangesAsync. The failed occurrence keeps PendingProcess in the
                    // database.
                    foreach (var entry in dbContext.ChangeTracker.Entries().Where(e => e.State != EntityState.Unchanged).ToList())
                        entry.State = EntityState.Detached;
                    dbContext.Entry(occurrence).State = EntityState.Detached;    // Aborting processing
                }
                // The cursor advances whether the occurrence succeeded or failed.
                lastId = occurrence.Id;
            }
            batchCount++;
        }
    }

    private async Task processOccurrenceAsync(Context context, SafOccurrence occurrence, CancellationToken ct)
    {
        // A cancellation thrown here is caught by the caller's catch and logged like any other
        // error. The next batch query, which receives ct, then throws and ends the run.
        ct.ThrowIfCancellationRequested();

        // Load blob
        if (occurrence.BlobId == null)
            throw new NotSupportedException($"Found unexpected SAF occurrence (Id: {occurrence.Id}) with PendingProcess and without BlobId");
        // The blob holds the UTF-8 JSON of the sync response, stored under the occurrence's
        // BlobId.
        var blob = await blobStorage.GetAsync(BlobStorageFolders.SafOccurence, occurrence.BlobId.Value);
        var blobData = Encoding.UTF8.GetString(blob);
        var response = JsonConvert.DeserializeObject<TRespostaSincronizaOcorrencia>(blobData)!;

        // Reset associated data
        if (occurrence.Features != null && occurrence.Features.Count > 0)
            occurrence.Features.Clear();

        // Occurrence data
        if (response.ocorrencia == null)
        {
            Logger.LogWarning("Found SAF occurrence ({Id}) without occurrence data", occurrence.Id);
        }
        else
        {
            // Photos are the attachments whose tipo equals the photo feature type Code. A null
            // attachment list counts as 0.
            occurrence.PhotoCount = response.ocorrencia.anexos?.Count(a => a.tipo == context.PhotoFeatureType.Code) ?? 0;
            if (occurrence.PhotoCount == 0)
            {
                Logger.LogWarning("Found SAF occurrence ({Id}) without a photo anexed", occurrence.Id);
            }
            occurrence.Date = response.ocorrencia.dataDaOcorrencia;
        }

        // Occurrence person
        if (response.ocorrencia?.pessoa != null)
        {
            // e-mail, CPF and phone
            occurrence.EmailAddress = response.ocorrencia.pessoa.email?.DbNormalize();
            occurrence.Cpf = response.ocorrencia.pessoa.cpf?.DbNormalize()?.RemoveNonAlphanumerics();
            // The raw phone is stored first. It is replaced below only when it parses as a valid
            // Brazilian number.
            occurrence.Phone = response.ocorrencia.pessoa.telefone;

            // Evict and format phone number
            if (!string.IsNullOrEmpty(occurrence.Phone))
            {
                try
                {
                    var phoneUtil = PhoneNumberUtil.GetInstance();
                    // Passing region BR lets libphonenumber read numbers written without a country
                    // code as Brazilian.
                    var phoneNumber = phoneUtil.Parse(occurrence.Phone, "BR");
                    if (phoneUtil.IsValidNumberForRegion(phoneNumber, "BR"))
                    {
                        var phone = phoneUtil.Format(phoneNumber, PhoneNumberFormat.INTERNATIONAL);
                        // The INTERNATIONAL format contains spaces and hyphens. Both are removed,
                        // leaving a compact string that starts with +55.
                        occurrence.Phone = Regex.Replace(phone, @"\s+", "").Replace("-", "");
                    }
                }
                catch
                {
                    // A parse error leaves the raw phone in place; only a warning is logged.
                    Logger.LogWarning("Found SAF occurrence ({Id}) with invalid pone number ({Phone})", occurrence.Id, occurrence.Phone);
                }
            }

            // Identification
            if (response.ocorrencia.documentos?.Any() == true)
            {
                // Only the first document whose tipo matches the identity document type is used.
                var identificationDoc = response.ocorrencia.documentos
                    .FirstOrDefault(d => d.tipo == context.IdentityDoc.Code);
                if (identificationDoc != null)
                {
                    // Each number is cut to at most 20 characters before normalization. Example: a
                    // 25-character number keeps its first 20 characters, while a 9-character
                    // number stays whole.
                    occurrence.Identification = identificationDoc.primeiroNumero?[0..Math.Min(20, identificationDoc.primeiroNumero.Length)].DbNormalize().RemoveNonAlphanumerics();
                    occurrence.Identification2 = identificationDoc.segundoNumero?[0..Math.Min(20, identificationDoc.segundoNumero.Length)].DbNormalize().RemoveNonAlphanumerics();
                    occurrence.IdentificationExpediterCode = identificationDoc.orgaoEmissor;
                    occurrence.IdentificationFederativeUnit = identificationDoc.uf?.ToString();
                }
            }
            // Features
            if (response.ocorrencia.pessoa.caracteristicas != null)
            {
                foreach (var c in response.ocorrencia.pessoa.caracteristicas)
                {
                    // An unknown option code throws. The caller catches it, detaches this
                    // occurrence's changes and leaves the occurrence pending.
                    var feature = context.Features.Where(f => f.Code == c.opcao).FirstOrDefault();
                    if (feature == null)
                    {
                        throw new NotSupportedException($"Found unexpected feature option (Code: {c.opcao}) without corresponting data");
                    }
                    // combProvider.Create returns an RT.Comb COMB Guid, which embeds a timestamp.
                    var ocorrenceFeature = new SafOccurrenceFeature
                    {
                        Id = combProvider.Create(),
                        OccurenceId = occurrence.Id,
                        Feature = feature,
                    };
                    occurrence.Features.Add(ocorrenceFeature);
                }
            }
        }

        // PendingProcess is cleared only after every step above succeeds. The single
        // SaveChangesAsync then writes the fields, the removed features and the added features
        // together.
        occurrence.PendingProcess = false;
        await dbContext.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Holds per-run lookup data. The null! defaults rely on runAsync setting all three properties
    /// before any occurrence is processed.
    /// </summary>
    private class Context
    {
        public SafEntity PhotoFeatureType { get; set; } = null!;
        public SafEntity IdentityDoc { get; set; } = null!;
        public List<SafFeatureValue> Features { get; set; } = null!;        
    }
}
