/*
 * Reads document batches, signature batches and electronic signature batches, either limited to
 * the current agent taken from BusinessService or by id alone. Each single-batch lookup throws
 * BATCH_DOES_NOT_EXIST when no row matches. In the "My" variants, a batch that belongs to another
 * agent is therefore reported the same way as a batch that does not exist. The paginated listing
 * turns entities into API models through ModelConverter and returns them with a total count.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business.Repositories;

public class DocumentBatchRepository
{
    private readonly BusinessService businessService;
    private readonly AppDbContext dbContext;
    private readonly ModelConverter modelConverter;
    private readonly ExceptionBuilder exception;
    private readonly ITimeService timeService;
    private readonly IOptions<BatchesConfig> batchesConfig;

    public DocumentBatchRepository(BusinessService businessService, AppDbContext dbContext, ModelConverter modelConverter, ExceptionBuilder exception, ITimeService timeService, IOptions<BatchesConfig> batchesConfig)
    {
        this.businessService = businessService;
        this.dbContext = dbContext;
        this.modelConverter = modelConverter;
        this.exception = exception;
        this.timeService = timeService;
        this.batchesConfig = batchesConfig;
    }

    public async Task<PaginatedSearchResponse<DocumentBatchModel>> GetBatchesPaginatedAsync(PaginatedSearchParams searchParams)
    {
        // Filter only by logged user.
        var agent = this.businessService.CurrentAgent;
        // The filtered query is built once and reused, so the page and the total apply the same
        // agent filter.
        var query = dbContext.DocumentBatches.Where(b => b.AgentId == agent.Id);
     
        // Orders by start date in the requested direction, then pages; for example Offset 20 and
        // Limit 10 return the 21st to 30th batch.
        var batches = await query.OrderBy(b=> b.DateStartedUtc, searchParams.Order).Skip(searchParams.Offset).Take(searchParams.Limit).ToListAsync();
        // The count runs as a second query without Skip and Take, so it gives the agent's full
        // batch count, not the page size.
        var total = await query.CountAsync();
        return new PaginatedSearchResponse<DocumentBatchModel>(batches.ConvertAll(b => modelConverter.ToModel(b)), total);
    }

    public async Task<SignatureBatch> GetSignatureBatchAsync(Guid id)
    {
        // Agent is included so callers can read it from the returned batch; no ownership filter is
        // applied.
        var batch = await dbContext.SignatureBatches.Include(c=> c.Agent).FirstOrDefaultAsync(s => s.Id == id);
        return batch ?? throw exception.Api(ErrorCodes.BATCH_DOES_NOT_EXIST);
    }

    public async Task<SignatureBatch> GetMySignatureBatchAsync(Guid id)
    {
        var agentId = businessService.CurrentAgent.Id;
        // The agent filter is part of the query, so another agent's batch is never loaded into
        // memory.
        var batch = await dbContext.SignatureBatches.Include(c => c.Agent).FirstOrDefaultAsync(s => s.Id == id && s.Agent.Id == agentId);
        return batch ?? throw exception.Api(ErrorCodes.BATCH_DOES_NOT_EXIST);
    }

    public async Task<ElectronicSignatureBatch> GetMyElectronicSignatureBatchAsync(Guid id)
    {
        var agentId = businessService.CurrentAgent.Id;
        var batch = await dbContext.ElectronicSignatureBatches.Include(c => c.Agent).FirstOrDefaultAsync(s => s.Id == id && s.Agent.Id == agentId);
        return batch ?? throw exception.Api(ErrorCodes.BATCH_DOES_NOT_EXIST);
    }
    public async Task<ElectronicSignatureBatch> GetElectronicSignatureBatchAsync(Guid id)
    {
        var batch = await dbContext.ElectronicSignatureBatches.Include(c => c.Agent).FirstOrDefaultAsync(s => s.Id == id);
        return batch ?? throw exception.Api(ErrorCodes.BATCH_DOES_NOT_EXIST);
    }

    public async Task<DocumentBatch> GetMyBatchAsync(Guid id)
    {
        // CurrentAgent.Id is read inside the expression, and EF Core sends it as a query
        // parameter.
        var batch = await dbContext.DocumentBatches.FirstOrDefaultAsync(d => d.Id == id && d.AgentId == businessService.CurrentAgent.Id);
        return batch ?? throw exception.Api(ErrorCodes.BATCH_DOES_NOT_EXIST);
    }

    public async Task<DocumentBatch> GetBatchAsync(Guid id)
    {
        var batch = await dbContext.DocumentBatches.FirstOrDefaultAsync(d => d.Id == id);
        // Matches on id only, so a batch belonging to any agent is returned.
        return batch ?? throw exception.Api(ErrorCodes.BATCH_DOES_NOT_EXIST);
    }

}
