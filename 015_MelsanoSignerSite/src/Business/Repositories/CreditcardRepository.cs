/*
 * Loads and creates stored credit cards tied to a gateway customer. SelectByIdAsync goes through
 * addIncludes, so the returned card carries its GatewayCustomer, and it turns a missing card into
 * an API error. CreateAsync builds a new card and saves it unless told not to.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class CreditcardRepository 
{
    readonly AppDbContext dbContext;
    readonly ExceptionBuilder exception;

    public CreditcardRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    IQueryable<Creditcard> addIncludes(IQueryable<Creditcard> query)
    {
        // Eager-loads GatewayCustomer. Any query that needs the customer on the card should pass
        // through here.
        return query.Include(d => d.GatewayCustomer);
    }

    public async Task<Creditcard> SelectByIdAsync(Guid id)
    {
        var queryForGettingFirstCreditcard = dbContext.Creditcards.Where(d => d.Id == id);

        var creditcard = await addIncludes(queryForGettingFirstCreditcard).FirstOrDefaultAsync();

        // A missing id raises PAYMENT_METHODS_NOT_FOUND with the id in the error data instead of
        // returning null.
        return creditcard ?? throw exception.Api(ErrorCodes.PAYMENT_METHODS_NOT_FOUND, new { CreditcardId = id });
    }

    public async Task<Creditcard> CreateAsync(Guid gatewayCustomerId, String holderName, int month, int year,
        string gatewayCreditcardKey, CreditcardBrandTypes brand, string displayNumber,
        string? description = null, string? billingInformationJsonStorageId = null,
        bool saveChanges = true)
    {
        var creditcard = new Creditcard()
        {
            Id = Guid.NewGuid(),
            BillingIdentificationJsonStorageId = billingInformationJsonStorageId,
            Brand = brand,
            Description = description,
            DisplayNumber = displayNumber.LastNDigits(4),
            GatewayKey = gatewayCreditcardKey,
            HolderName = holderName,
            Month = month,
            Year = year,
            GatewayCustomerId = gatewayCustomerId
        };

        this.dbContext.Creditcards.Add(creditcard);

        // With saveChanges false, the card is only added to the context, so a caller can write it
        // together with other changes in its own SaveChangesAsync. Either way, the returned object
        // already has its Id.
        if (saveChanges)
         await dbContext.SaveChangesAsync();

        return creditcard;
    }
}
