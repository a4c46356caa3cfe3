/*
 * Pulls reference data and occurrence numbers from a SAF service client and mirrors them into the
 * application database. RunAsync hands runAsync to the base job. runAsync reads the last-sync tick
 * count from the state entries. If a count is stored, it requests changes since that instant; if
 * none is stored, it requests a full restore. The response becomes a SafSyncDto, and syncDataAsync
 * upserts each family in a fixed order, in chunks of BatchSyncSize. The new sync stamp is written
 * only after every step has finished, so a failed run keeps the previous stamp.
 */
using Melsano.Spa.Engine;
using Hangfire;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.SafClient;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Jobs;

/// <summary>
/// Hangfire-facing job that drives one SAF synchronisation per RunAsync call, with all database
/// writes going through the single injected dbContext.
/// </summary>
public class SafSyncJob : BaseJob, ISafSyncJob
{
    private readonly SafClientFactory safClientFactory;
    /// <summary>
    /// Shared by every sync method; each chunk's changes are saved before the next chunk is
    /// queried.
    /// </summary>
    private readonly AppDbContext dbContext;
    private readonly StateEntryService stateEntryService;
    private readonly ITimeProvider timeProvider;
    private readonly ICombProvider combProvider;
    /// <summary>
    /// BatchSyncSize from this configuration sets the chunk size for every upsert loop below.
    /// </summary>
    private readonly IOptions<SafConfig> safConfig;
    private readonly SafCache safCache;

    public SafSyncJob(
        ILoggerFactory loggerFactory,
        IExecutionLocator executionLocator,
        SafClientFactory safClientFactory,
        AppDbContext dbContext,
        StateEntryService stateEntryService,
        ITimeProvider timeProvider,
        ICombProvider combProvider,
        IOptions<SafConfig> safConfig,
        SafCache safCache) : base(loggerFactory, executionLocator)
    {
        this.safClientFactory = safClientFactory;
        this.dbContext = dbContext;
        this.stateEntryService = stateEntryService;
        this.timeProvider = timeProvider;
        this.combProvider = combProvider;
        this.safConfig = safConfig;
        this.safCache = safCache;
    }

    public async Task RunAsync(IJobCancellationToken jct)
    {
        // Passes preventMultipleExecution as false, so the base job is not asked to block
        // overlapping runs of this job.
        await RunAsync(null, jct, ct => runAsync(ct), preventMultipleExecution: false);
    }

    private async Task runAsync(CancellationToken ct)
    {
        // The stored value is DateTimeOffset.UtcTicks written as a decimal string by the last
        // successful run.
        var timeOfLastSyncAsString = await stateEntryService.GetAsync(Constants.StateEntries.SafLastSyncDateUtcTicks);

        DateTimeOffset? timeOfLastSync = null;
        // A missing or empty entry leaves timeOfLastSync null, which selects the full restore
        // branch below.
        if (!string.IsNullOrEmpty(timeOfLastSyncAsString))
        {
            // The ticks are rebuilt with a zero offset because they were stored as UtcTicks;
            // long.Parse throws if the entry is not numeric.
            timeOfLastSync = new DateTimeOffset(long.Parse(timeOfLastSyncAsString), TimeSpan.Zero);
        }

        var safSystemClient = safClientFactory.CreateClient();

        // Captured before the remote call, so the next incremental request starts from this
        // earlier instant rather than from when this run ended.
        var syncDateTicks = timeProvider.Now.UtcTicks.ToString();

        SafSyncDto? safSyncResult = null;
        if (timeOfLastSync is not null)
        {
            // Incremental path: asks only for data changed since the last stored sync instant,
            // sent as a UTC DateTime.
            var respostaSincroniza = await safSystemClient.sincronizaAsync(new TComandoSincroniza
            {
                aPartirDe = timeOfLastSync.Value.UtcDateTime
            });

            // Any non-success code aborts the whole run with the serialised response in the
            // message, before any database work and before the stamp is updated.
            if (respostaSincroniza.codigo != TCodigoResposta.Sucesso)
            {
                throw new Exception($@"Error response while syncing SAF. {JsonConvert.SerializeObject(respostaSincroniza)}");
            }

            safSyncResult = new SafSyncDto(respostaSincroniza);
        }
        else
        {
            // Full restore path, taken on the first run or whenever the stamp entry is absent.
            var respostaRestaura = await safSystemClient.restauraAsync(new TComandoRestaura());

            if (respostaRestaura.codigo != TCodigoResposta.Sucesso)
            {
                throw new Exception($@"Error response while restauring SAF. {JsonConvert.SerializeObject(respostaRestaura)}");
            }

            safSyncResult = new SafSyncDto(respostaRestaura);
        }

        // Runs before the stamp is saved; if it throws, the old stamp remains and the next run
        // repeats the same window.
        await syncDataAsync(safSyncResult, ct);

        await stateEntryService.CreateOrUpdateAsync(Constants.StateEntries.SafLastSyncDateUtcTicks, syncDateTicks);
    }

    private async Task syncDataAsync(SafSyncDto sync, CancellationToken ct)
    {
        // Every family is synced even after an earlier one reports changes; the list only feeds
        // the Any check below.
        var syncResults = new List<bool>();

        syncResults.Add(await syncAutoridadesAsync(sync.Autoridades, ct));
        syncResults.Add(await syncTiposDeDocumentosAsync(sync.TiposDeDocumentos, ct));
        syncResults.Add(await syncCodinomesAsync(sync.Codinomes, ct));
        syncResults.Add(await syncDiligenciasAsync(sync.Diligencias, ct));
        syncResults.Add(await syncOrgaosEmissoresAsync(sync.OrgaosEmissores, ct));
        syncResults.Add(await syncTiposDeCaracteristicasAsync(sync.TiposDeCaracteristicas, ct));
        // Must follow syncTiposDeCaracteristicasAsync, because option rows look up their feature
        // type among rows that call has already saved.
        syncResults.Add(await syncOpcoesDeCaracteristicasAsync(sync.OpcoesDeCaracteristicas, ct));

        // The entity stamp moves only when at least one reference family inserted or renamed a
        // row; occurrences never affect it.
        if (syncResults.Any(r => r))
        {
            await stateEntryService.CreateOrUpdateAsync(Constants.StateEntries.SafEntitiesLastUpdateDateUtcTicks, timeProvider.Now.UtcTicks.ToString());
        }

        // Occurrences come last and report nothing back, so they cannot change the entity stamp.
        await syncOccurrenceAsync(sync.Ocorrencias, ct);
    }

    /// <summary>
    /// Generic upsert for SafEntities rows of one type, matched on type code plus code. Rows are
    /// inserted or renamed but never deleted. Returns true if any chunk changed. For example, 250
    /// entities with a batch size of 100 give chunks of 100, 100 and 50, each costing one lookup
    /// query and at most one save.
    /// </summary>
    async Task<bool> syncEntityAsync(IEnumerable<SafEntityDto>? entities, SafEntityTypes type, CancellationToken ct)
    {
        // Null or empty input returns false without touching the database.
        if (entities is null || !entities.Any()) return false;

        var hasChanges = false;
        var chunks = entities.Chunk(safConfig.Value.BatchSyncSize);
        foreach (var chunk in chunks)
        {
            var codes = chunk.Select(g => g.Code);

            ct.ThrowIfCancellationRequested();

            bool hasBatchChanges = false;

            // Filtering on the type code keeps equal codes from different SafEntityTypes in
            // separate rows.
            var existingEntities = await dbContext.SafEntities.Where(sg => sg.TypeCode == type.GetCode() && codes.Contains(sg.Code))
                .ToListAsync(ct);

            var existingEntitiesCode = existingEntities.Select(eg => eg.Code);
            var newEntities = chunk.Where(o => !existingEntitiesCode.Contains(o.Code)).ToList();
            var entitiesToEdit = existingEntities;

            foreach (var newEntity in newEntities)
            {
                hasBatchChanges = true;

                var entity = new SafEntity
                {
                    Id = combProvider.Create(),
                    Type = type,
                    Code = newEntity.Code,
                    Name = newEntity.Name
                };

                dbContext.SafEntities.Add(entity);
            }

            foreach (var entityToEdit in entitiesToEdit)
            {
                // Always finds a match, because existing rows were queried by this chunk's codes.
                var uEntityToEdit = chunk.First(b => b.Code == entityToEdit.Code);

                if (entityToEdit.Name != uEntityToEdit.Name)
                {
                    entityToEdit.Name = uEntityToEdit.Name;

                    hasBatchChanges = true;
                }
            }

            // Saves only chunks that actually changed, so unchanged batches cost no write.
            if (hasBatchChanges)
            {
                await dbContext.SaveChangesAsync(ct);
            }

            // Accumulates across chunks, so one changed chunk makes the whole family report true.
            hasChanges |= hasBatchChanges;
        }

        return hasChanges;
    }

    Task<bool> syncAutoridadesAsync(List<TAutoridade>? autoridades, CancellationToken ct)
    {
        return syncEntityAsync(autoridades?.Select(a => new SafEntityDto(a.codigo, a.nome)), SafEntityTypes.Autoridades, ct);
    }

    Task<bool> syncTiposDeDocumentosAsync(List<TTipoDeDocumento>? tiposDeDocumentos, CancellationToken ct)
    {
        return syncEntityAsync(tiposDeDocumentos?.Select(tdd => new SafEntityDto(tdd.codigo, tdd.descricao)), SafEntityTypes.TiposDeDocumentos, ct);
    }

    Task<bool> syncCodinomesAsync(List<TCodinome>? codinomes, CancellationToken ct)
    {
        return syncEntityAsync(codinomes?.Select(c => new SafEntityDto(c.codigo, c.codinome)), SafEntityTypes.Codinomes, ct);
    }

    Task<bool> syncDiligenciasAsync(List<TDiligencia>? diligencias, CancellationToken ct)
    {
        return syncEntityAsync(diligencias?.Select(d => new SafEntityDto(d.codigo, d.descricao)), SafEntityTypes.Diligencias, ct);
    }

    Task<bool> syncOrgaosEmissoresAsync(List<TOrgaoEmissor>? orgaosEmissores, CancellationToken ct)
    {
        // The stored name joins both fields; sigla "AB" with nome "Cd" becomes "AB (Cd)".
        return syncEntityAsync(orgaosEmissores?.Select(oe => new SafEntityDto(oe.codigo, $"{oe.sigla} ({oe.nome})")), SafEntityTypes.OrgaosEmissores, ct);
    }

    /// <summary>
    /// Same chunked upsert as syncEntityAsync, but on SafFeatureTypes, matched on code alone
    /// because that table carries no type code.
    /// </summary>
    async Task<bool> syncTiposDeCaracteristicasAsync(List<TTipoDeCaracteristica>? tiposDeCaracteristicas, CancellationToken ct)
    {
        if (tiposDeCaracteristicas is null || !tiposDeCaracteristicas.Any()) return false;

        var hasChanges = false;
        var chunks = tiposDeCaracteristicas.Chunk(safConfig.Value.BatchSyncSize);
        foreach (var chunk in chunks)
        {
            var codes = chunk.Select(g => g.codigo);

            ct.ThrowIfCancellationRequested();

            bool hasBatchChanges = false;

            var existingEntities = await dbContext.SafFeatureTypes.Where(sg => codes.Contains(sg.Code))
                .ToListAsync(ct);

            var existingEntitiesCode = existingEntities.Select(eg => eg.Code);
            var newEntities = chunk.Where(o => !existingEntitiesCode.Contains(o.codigo)).ToList();
            var entitiesToEdit = existingEntities;

            foreach (var newEntity in newEntities)
            {
                hasBatchChanges = true;

                var entity = new SafFeatureType
                {
                    Id = combProvider.Create(),
                    Code = newEntity.codigo,
                    Name = newEntity.descricao
                };

                dbContext.SafFeatureTypes.Add(entity);
            }

            foreach (var entityToEdit in entitiesToEdit)
            {
                var uEntityToEdit = chunk.First(b => b.codigo == entityToEdit.Code);

                if (entityToEdit.Name != uEntityToEdit.descricao)
                {
                    entityToEdit.Name = uEntityToEdit.descricao;

                    hasBatchChanges = true;
                }
            }

            if (hasBatchChanges)
            {
                await dbContext.SaveChangesAsync(ct);
            }

            hasChanges |= hasBatchChanges;
        }

        return hasChanges;
    }

    async Task<bool> syncOpcoesDeCaracteristicasAsync(List<TOpcaoDeCaracteristica>? opcoesDeCaracteristicas, CancellationToken ct)
    {
        if (opcoesDeCaracteristicas is null || !opcoesDeCaracteristicas.Any()) return false;

        // Loads every feature type once, after the previous step has saved any new ones, so
        // inserts below can link to them in memory.
        var types = await dbContext.SafFeatureTypes.ToListAsync();

        var hasChanges = false;
        var chunks = opcoesDeCaracteristicas.Chunk(safConfig.Value.BatchSyncSize);
        foreach (var chunk in chunks)
        {
            var codes = chunk.Select(g => g.codigo);

            ct.ThrowIfCancellationRequested();

            bool hasBatchChanges = false;

            var existingEntities = await dbContext.SafFeatureValues.Where(sg => codes.Contains(sg.Code))
                .ToListAsync(ct);

            var existingEntitiesCode = existingEntities.Select(eg => eg.Code);
            var newEntities = chunk.Where(o => !existingEntitiesCode.Contains(o.codigo)).ToList();
            var entitiesToEdit = existingEntities;

            foreach (var newEntity in newEntities)
            {
                hasBatchChanges = true;

                // First throws if an option's tipo matches no feature type code, which aborts the
                // run before the stamp update.
                var type = types.First(t => t.Code == newEntity.tipo);

                var entity = new SafFeatureValue
                {
                    Id = combProvider.Create(),
                    Code = newEntity.codigo,
                    Name = newEntity.descricao,
                    Type = type
                };

                dbContext.SafFeatureValues.Add(entity);
            }

            // Existing options only get their name refreshed; their linked feature type is left as
            // stored.
            foreach (var entityToEdit in entitiesToEdit)
            {
                var uEntityToEdit = chunk.First(b => b.codigo == entityToEdit.Code);

                if (entityToEdit.Name != uEntityToEdit.descricao)
                {
                    entityToEdit.Name = uEntityToEdit.descricao;

                    hasBatchChanges= true;
                }
            }

            if (hasBatchChanges)
            {
                await dbContext.SaveChangesAsync(ct);
            }

            hasChanges |= hasBatchChanges;
        }

        return hasChanges;
    }

    /// <summary>
    /// Marks every occurrence number in the response as pending sync, creating rows for unknown
    /// numbers; nothing is returned to the caller.
    /// </summary>
    async Task syncOccurrenceAsync(List<TNumeroOcorrencia>? ocorrencias, CancellationToken ct)
    {
        if (ocorrencias is null || !ocorrencias.Any()) return;

        var chunks = ocorrencias.Chunk(safConfig.Value.BatchSyncSize);
        foreach (var chunk in chunks)
        {
            // DbNormalize is applied for the query, the comparison and the stored value, so
            // numbers match their stored form.
            var ocrrNumbers = chunk.Select(o => o.numero.DbNormalize()).ToList();

            ct.ThrowIfCancellationRequested();

            var existingOcrrNumbers = await dbContext.SafOccurrences.Where(sro => ocrrNumbers.Contains(sro.Number))
                .ToListAsync(ct);

            var existingOcrrNumber = existingOcrrNumbers.Select(eo => eo.Number);

            var newOcrrNumbers = chunk.Where(o => !existingOcrrNumber.Contains(o.numero.DbNormalize())).ToList();

            // Only rows not yet pending are flipped; rows already pending stay as they are.
            var existingOcrrNotPendingSync = existingOcrrNumbers.Where(eo => !eo.PendingSync);
            foreach (var ocrrToSync in existingOcrrNotPendingSync)
            {
                ocrrToSync.PendingSync = true;
            }
            foreach (var newOcrrNumber in newOcrrNumbers)
            {
                var ocr = new SafOccurrence
                {
                    Id = combProvider.Create(),
                    Number = newOcrrNumber.numero.DbNormalize(),
                    PendingSync = true
                };

                dbContext.SafOccurrences.Add(ocr);
            }

            // Saves every chunk unconditionally, even when it holds no new or newly flagged rows.
            await dbContext.SaveChangesAsync(ct);
        }
    }
}
