/*
 * Reads document batches of several kinds (signature, electronic signature, restoration) from the
 * database. The two ongoing queries return in-flight batches and are capped by BatchesConfig. The
 * paginated query lists the current agent's batches, and the Get methods fetch a single batch by
 * id. Methods whose names contain My also require the batch to belong to
 * businessService.CurrentAgent. Every single-batch lookup reports a missing or foreign batch with
 * SIGNATURE_BATCH_NOT_FOUND.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class DocumentBatchRepository 
{
    readonly BusinessService businessService;
    readonly AppDbContext dbContext;
    readonly ModelConverter modelConverter;
    readonly ExceptionBuilder exception;
    /// <summary>
    /// Supplies the current UTC time that ends the restoration age window.
    /// </summary>
    readonly ITimeService timeService;
    /// <summary>
    /// Read through Value on each call. It supplies the result cap and the age window in days.
    /// </summary>
    readonly IOptions<BatchesConfig> batchesConfig;

    public DocumentBatchRepository(  BusinessService businessService
                                    ,AppDbContext dbContext
                                    ,ModelConverter modelConverter
                                    ,ExceptionBuilder exception
                                    ,ITimeService timeService
                                    ,IOptions<BatchesConfig> batchesConfig
                                    )
    {
        this.businessService = businessService;
        this.dbContext = dbContext;
        this.modelConverter = modelConverter;
        this.exception = exception;
        this.timeService = timeService;
        this.batchesConfig = batchesConfig;
    }

    /// <summary>
    /// Returns batches that are Created, Running, Processing, Initialized or CancelRequested (the statuses the batches
    /// keep while they run) and hold at least one
    /// document, newest start first. The result is capped by
    /// MaxOnGoingDocumentBatchesItemsRetrievedFromDatabase, so older ongoing batches beyond the cap
    /// are not returned.
    /// </summary>
    public async Task<List<DocumentBatch>> GetOngoingBatchesAsync()
    {
        // Statuses are stored as codes, so each enum value is converted with EnumEncoding.GetCode
        // before it is compared with StatusCode in the query.
        var ongoingStatus = new DocumentBatchStatus[]
            {
                DocumentBatchStatus.Created,
                DocumentBatchStatus.Running,
                DocumentBatchStatus.Processing,
                DocumentBatchStatus.Initialized,
                DocumentBatchStatus.CancelRequested
            }.Select(status => EnumEncoding.GetCode(status)).ToArray();

        return await dbContext.DocumentBatches
                                      .Where(b => ongoingStatus.Contains(b.StatusCode))
                                      .Where(b => b.TotalDocumentsCount > 0)
                                      .OrderByDescending(b => b.DateStartedUtc)
                                      .Take(batchesConfig.Value.MaxOnGoingDocumentBatchesItemsRetrievedFromDatabase)
                                      .ToListAsync();
    }

    /// <summary>
    /// Unlike GetOngoingBatchesAsync, only the statuses a restoration runs and is canceled under (Processing and
    /// CancelRequested) count here, and only batches started inside the configured age window.
    /// </summary>
    public async Task<List<DocumentBatch>> GetOngoingRestorationBatchesAsync()
    {
        // Taking Math.Abs and then negating makes the window reach into the past whatever the sign
        // of the setting. For example, 7 and -7 both give a fromDate seven days before now.
        var fromDate = timeService.GetUtcNow().AddDays(Math.Abs(batchesConfig.Value.MaxAgeForOnGoingDocumentBatchesInDays) * -1);

        // Only the Processing and CancelRequested codes are matched, so recent restorations in
        // other ongoing statuses are not returned.
        var completing = EnumEncoding.GetCode(DocumentBatchStatus.Processing);
        var canceling = EnumEncoding.GetCode(DocumentBatchStatus.CancelRequested);

        var list = await dbContext.RestorationBatches
                                      .Where(b => b.TotalDocumentsCount > 0 && b.DateStartedUtc >= fromDate && (b.StatusCode == completing || b.StatusCode == canceling))
                                      .OrderByDescending(b => b.DateStartedUtc)
                                      .Take(batchesConfig.Value.MaxOnGoingDocumentBatchesItemsRetrievedFromDatabase)
                                      .ToListAsync();

        // Each restoration batch is cast to DocumentBatch, so callers get the same element type as
        // from GetOngoingBatchesAsync.
        return list.ConvertAll(b => (DocumentBatch)b);
    }

    public async Task<PaginatedSearchResponse<DocumentBatchModel>> GetBatchesPaginatedAsync(PaginatedSearchParams searchParams)
    {
        var agent = businessService.CurrentAgent;

        // Only batches owned by the current agent are listed.
        var query = dbContext.DocumentBatches
                            .Where(b => b.AgentId == agent.Id);

        // Sorted by start date in the direction given by searchParams.Order before paging. For
        // example, with 35 batches, Offset 20 and Limit 10 return the 21st to 30th.
        var resultsQuery = query.OrderBy(b => b.DateStartedUtc, searchParams.Order)
                                    .Skip(searchParams.Offset)
                                    .Take(searchParams.Limit);


        var batches = await resultsQuery.ToListAsync();

        // Counted on the unpaged query, so the total is the agent's full batch count (35 in the
        // example), not the page size. This takes a second round trip to the database.
        var total = await query.CountAsync();

        return new PaginatedSearchResponse<DocumentBatchModel>(batches.ConvertAll(b => modelConverter.ToModel(b)),total );
    }

        /// <summary>
        /// Loads any agent's signature batch together with its Agent. GetMySignatureBatchAsync is
        /// the variant that also checks ownership.
        /// </summary>
        public async Task<SignatureBatch> GetSignatureBatchAsync(Guid id)
    {
        var batch = await dbContext.SignatureBatches.Include(c => c.Agent)
                                                   .FirstOrDefaultAsync(s => s.Id == id);

        return batch ?? throw exception.Api(ErrorCodes.SIGNATURE_BATCH_NOT_FOUND);
    }

    public async Task<SignatureBatch> GetMySignatureBatchAsync(Guid id)
    {
        var agentId = businessService.CurrentAgent.Id;
        var batch = await dbContext.SignatureBatches.Include(c => c.Agent)
                                                    .FirstOrDefaultAsync(s => s.Id == id && s.AgentId == agentId);
        return batch ?? throw exception.Api(ErrorCodes.SIGNATURE_BATCH_NOT_FOUND);
    }

    public async Task<ElectronicSignatureBatch> GetMyElectronicSignatureBatchAsync(Guid id)
    {
        var agentId = businessService.CurrentAgent.Id;
        var batch = await dbContext.ElectronicSignatureBatches.Include(c => c.Agent)
                                                    .FirstOrDefaultAsync(s => s.Id == id && s.AgentId == agentId);
        return batch ?? throw exception.Api(ErrorCodes.SIGNATURE_BATCH_NOT_FOUND);
    }

    /// <summary>
    /// No ownership check here. GetMyElectronicSignatureBatchAsync adds one.
    /// </summary>
    public async Task<ElectronicSignatureBatch> GetElectronicSignatureBatchAsync(Guid id)
    {
        var batch = await dbContext.ElectronicSignatureBatches.Include(c => c.Agent)
                                                    .FirstOrDefaultAsync(s => s.Id == id);
        return batch ?? throw exception.Api(ErrorCodes.SIGNATURE_BATCH_NOT_FOUND);
    }

    public async Task<RestorationBatch> GetRestorationBatchAsync(Guid id)
    {
        var batch = await dbContext.RestorationBatches.Include(c => c.Agent)
                                                   .FirstOrDefaultAsync(s => s.Id == id);

        // Restoration lookups reuse SIGNATURE_BATCH_NOT_FOUND, so the error code alone does not
        // tell which kind of batch was missing.
        return batch ?? throw exception.Api(ErrorCodes.SIGNATURE_BATCH_NOT_FOUND);
    }

    public async Task<RestorationBatch> GetMyRestorationBatchAsync(Guid id)
    {    
        var batch = await dbContext.RestorationBatches.Include(c => c.Agent)
                                                    .FirstOrDefaultAsync(s => s.Id == id && s.AgentId == businessService.CurrentAgent.Id);
        return batch ?? throw exception.Api(ErrorCodes.SIGNATURE_BATCH_NOT_FOUND);
    }

    public async Task<DocumentBatch> GetMyBatchAsync(Guid id)
    {
        // Unlike the typed lookups, nothing is included here, so only the batch row itself is
        // loaded.
        var batch = await dbContext.DocumentBatches.FirstOrDefaultAsync(d => d.Id == id && d.AgentId == businessService.CurrentAgent.Id);
        return batch ?? throw exception.Api(ErrorCodes.SIGNATURE_BATCH_NOT_FOUND);
    }

    public async Task<DocumentBatch> GetBatchAsync(Guid id)
    {
        // Finds a batch of any agent by id across all of DocumentBatches. A missing id throws
        // SIGNATURE_BATCH_NOT_FOUND.
        var batch = await dbContext.DocumentBatches.FirstOrDefaultAsync(d => d.Id == id);
        return batch ?? throw exception.Api(ErrorCodes.SIGNATURE_BATCH_NOT_FOUND);
    }

}
