/*
 * Looks up and creates DatavalidIdentifier rows, and updates their status. Lookup and creation
 * both pass the identifier through RemoveNonDigits, so a value is searched in the same form it was
 * stored. CreateAsync only adds the row to the context, and the row reaches the database on the
 * next SaveChangesAsync, such as the one in UpdateStatusAsync.
 */
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Microsoft.Extensions.Options;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class DatavalidIdentifierRepository 
{ 
    readonly AppDbContext dbContext;

    public DatavalidIdentifierRepository(AppDbContext dbContext) : base()
    {
        this.dbContext = dbContext;
    }

    public async Task<DatavalidIdentifier?> SelectByIdentifierAsync(string identifier)
    {
        var normalizedIdentifier = identifier.RemoveNonDigits();

        // Returns null when no stored identifier matches the normalized value.
        return await dbContext
                                        .DatavalidIdentifiers
                                        .Where(id => id.Identifier == normalizedIdentifier)
                                        .FirstOrDefaultAsync();
    }

    public async Task<DatavalidIdentifier> CreateAsync(string identifier)
    {
        var datavalidIdentifier = new DatavalidIdentifier()
        {
            Id = Guid.NewGuid(),
            Identifier = identifier.RemoveNonDigits()
        };
        await dbContext.DatavalidIdentifiers.AddAsync(datavalidIdentifier);
        return datavalidIdentifier;
    }

    public async Task UpdateStatusAsync(DatavalidIdentifier datavalidIdentifier, DatavalidIdentifierStatus status)
    {
        // The entity must be tracked by this same context, as returned by SelectByIdentifierAsync
        // or CreateAsync, for these changes to be written. LastQueryDate takes local time through
        // DateTimeOffset.Now.
        datavalidIdentifier.Status = status;
        datavalidIdentifier.LastQueryDate = DateTimeOffset.Now;
        // This save also writes any row still pending from CreateAsync.
        await dbContext.SaveChangesAsync();
    }
}
