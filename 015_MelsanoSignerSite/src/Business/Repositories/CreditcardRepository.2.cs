/*
 * Loads saved credit cards together with their gateway customer, and creates new card records. A
 * lookup by id throws an API error carrying that id instead of returning null. CreateAsync assigns
 * the id itself and can leave saving to the caller, so the new card can be committed together with
 * other pending changes.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

public class CreditcardRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public CreditcardRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    /// <summary>
    /// The Include loads the GatewayCustomer navigation in the same query, so callers of
    /// SelectByIdAsync can read it without lazy loading.
    /// </summary>
    private IQueryable<Creditcard> addIncludes(IQueryable<Creditcard> query)
    {
        return query.Include(d => d.GatewayCustomer);
    }

    public async Task<Creditcard> SelectByIdAsync(Guid id)
    {
        var model = await addIncludes(dbContext.Creditcards.Where(d => d.Id == id)).FirstOrDefaultAsync();
        // A missing card raises CREDITCARD_NOT_FOUND with a creditcardId payload rather than
        // returning null.
        return model ?? throw exception.Api(ErrorCodes.CREDITCARD_NOT_FOUND, new { creditcardId = id });
    }

    public async Task<Creditcard> CreateAsync(Guid gatewayCustomerId, string holderName, int month, int year, string gatewayCreditcardKey, CreditcardBrandTypes brand, string displayNumber, string description = null, string billingInformationJsonStorageId = null, bool saveChanges = true)
    {
        var creditcard = new Creditcard
        {
            Id = Guid.NewGuid(),
            BillingIdentificationJsonStorageId = billingInformationJsonStorageId,
            Brand = brand,
            Description = description,
            DisplayNumber = StringExtensions.LastNDigits(displayNumber, 4),
            GatewayKey = gatewayCreditcardKey,
            HolderName = holderName,
            Month = month,
            Year = year,
            GatewayCustomerId = gatewayCustomerId
        };
        dbContext.Creditcards.Add(creditcard);
        // With saveChanges false the card is only tracked; it is written when the caller runs
        // SaveChangesAsync on this same context. Its Id is usable before then.
        if (saveChanges)
        {
            await dbContext.SaveChangesAsync();
        }
        return creditcard;
    }

    

}
