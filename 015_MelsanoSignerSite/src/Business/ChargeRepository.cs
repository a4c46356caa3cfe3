/*
 * Reads and creates charges for an invoice through the EF Core context, and computes an invoice
 * total from them. New charges are only staged with AddAsync, so they persist when the caller
 * saves the same context. A prepaid plan invoice's value is one plan amount, either supplied or
 * taken from the latest Plan charge, plus the sum of all non-plan charges.
 */
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business;

public class ChargeRepository
{
    private readonly AppDbContext dbContext;
    private readonly ITimeService timeService;

    public ChargeRepository(AppDbContext dbContext, ITimeService timeService)
    {
        this.dbContext = dbContext;
        this.timeService = timeService;
    }

    public Task<List<Charge>> SelectByInvoiceAsync(int invoiceId)
    {
        return dbContext.Charges.Where(c => c.InvoiceId == invoiceId).ToListAsync();
    }

    public async Task<List<Charge>> SelectByInvoiceOrderByDateAsync(int invoiceId)
    {
        // Ordering happens in memory after the query, so the database returns the invoice's
        // charges unsorted.
        var charges = await SelectByInvoiceAsync(invoiceId);
        return charges
            .OrderBy(c => c.Date)
            .ToList();
    }

    private async Task<Charge> createAsync(Api.ChargeTypes type, Invoice invoice, Guid entityId, Api.EntityTypes entityType, decimal value, string? description = null)
    {
        // The date comes from the injected time service, not the system clock, so callers and
        // tests control the timestamp.
        var charge = new Charge
        {
            Id = Guid.NewGuid(),
            Date = timeService.GetDateNow(),
            Type = type,
            Invoice = invoice,
            Value = value,
            Description = description,
            EntityId = entityId,
            EntityType = entityType
        };
        // AddAsync only starts tracking the entity; nothing is written until changes on this
        // context are saved.
        await dbContext.Charges.AddAsync(charge);
        return charge;
    }

    public Task<Charge> CreatePlanAsync(Invoice invoice, Guid billingPlanId, decimal value, string? description = null)
    {
        return createAsync(Api.ChargeTypes.Plan, invoice, billingPlanId, Api.EntityTypes.BillingPlan, value, description);
    }

    public Task<Charge> CreateInvoiceAdditionalAsync(Invoice invoice, Guid oldInvoiceId, decimal value)
    {
        return createAsync(Api.ChargeTypes.InvoiceAdditional, invoice, oldInvoiceId, Api.EntityTypes.Invoice, value);
    }

    public async Task<decimal> CalculatePrepaidPlanInvoiceValueAsync(int invoiceId, decimal? planCharge = null)
    {
        var charges = await SelectByInvoiceAsync(invoiceId);

        // A supplied planCharge wins; otherwise the newest Plan charge is used. With Plan charges
        // of 100 and then 120 and other charges of 30 and -10, the result is 120 + 20 = 140; with
        // no plan charge at all, the plan part is 0.
        planCharge ??= charges
            .Where(c => c.Type == Api.ChargeTypes.Plan)
            .OrderByDescending(c => c.Date)
            .FirstOrDefault()
            ?.Value;

        // Every non-plan charge counts, whatever its type, so any new charge type is added here
        // too.
        var additionalOrDiscount = charges
            .FindAll(c => c.Type != Api.ChargeTypes.Plan)
            .Sum(c => c.Value);

        return planCharge.GetValueOrDefault() + additionalOrDiscount;
    }
}
