/*
 * Stores and purges cloud signature session blobs. AddAsync saves one blob at once,
 * GetExpiredBatchAsync reads blobs past a cutoff, and the two delete methods remove rows by id, so
 * a cleanup loop can read a batch and then delete its ids.
 */
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class CloudSignatureSessionBlobRepository
{
    readonly AppDbContext dbContext;

    public CloudSignatureSessionBlobRepository(AppDbContext dbContext)
    {
        this.dbContext = dbContext;
    }

    public virtual async Task AddAsync(CloudSignatureSessionBlob blob)
    {
        dbContext.CloudSignatureSessionBlobs.Add(blob);
        await dbContext.SaveChangesAsync();
    }

    public virtual async Task<List<CloudSignatureSessionBlob>> GetExpiredBatchAsync(DateTime cutoffUtc, int batchSize)
    {
        // Returns the oldest expiry first, at most batchSize rows. The rows are untracked, so they
        // are removed only through the id-based delete methods.
        return await dbContext.CloudSignatureSessionBlobs
            .AsNoTracking()
            .Where(b => b.ExpiresAtUtc < cutoffUtc)
            .OrderBy(b => b.ExpiresAtUtc)
            .Take(batchSize)
            .ToListAsync();
    }

    public virtual Task RemoveByIdAsync(Guid id)
    {
        // ExecuteDeleteAsync runs the delete in the database straight away, without
        // SaveChangesAsync or the change tracker.
        return dbContext.CloudSignatureSessionBlobs
            .Where(b => b.Id == id)
            .ExecuteDeleteAsync();
    }

    public virtual Task DeleteByIdsAsync(List<Guid> ids)
    {
        return dbContext.CloudSignatureSessionBlobs
            .Where(b => ids.Contains(b.Id))
            .ExecuteDeleteAsync();
    }
}
