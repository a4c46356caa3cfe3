/*
 * Reads and creates payments for invoices through AppDbContext. Reads go through addIncludes, so
 * each loaded payment carries its Invoice and that invoice's GatewayInvoices. Entities are
 * tracked, and CreateAsync can either save at once or leave saving to the caller.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business.Repositories;

public class PaymentRepository
{
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;

    public PaymentRepository(AppDbContext dbContext, ExceptionBuilder exception)
    {
        this.dbContext = dbContext;
        this.exception = exception;
    }

    private IQueryable<Payment> addIncludes(IQueryable<Payment> query)
        => query.Include(p => p.Invoice).ThenInclude(i => i.GatewayInvoices);

    /// <summary>
    /// A missing id throws PAYMENT_NOT_FOUND with the id attached.
    /// </summary>
    public async Task<Payment> SelectByIdAsync(Guid id)
    {
        var query = dbContext.Payments.Where(d => d.Id == id);
        return await addIncludes(query).FirstOrDefaultAsync()
            ?? throw exception.Api(ErrorCodes.PAYMENT_NOT_FOUND, new { id });
    }

    public async Task<List<Payment>> SelectByInvoiceAsync(int invoiceId)
    {
        var query = dbContext.Payments.Where(d => d.InvoiceId == invoiceId);
        return await addIncludes(query).ToListAsync();
    }

    /// <summary>
    /// Loads all payments of the invoice and tests IsValid in memory; if several are valid, the
    /// first one the query returned is used, and none gives null.
    /// </summary>
    public async Task<Payment?> SelectValidPaymentForInvoiceAsync(int invoiceId)
    {
        var payments = await SelectByInvoiceAsync(invoiceId);
        return payments.FirstOrDefault(p => p.IsValid);
    }

    /// <summary>
    /// The Id is generated here, so it is known before saving; pass saveChanges false to include
    /// the payment in a larger set of changes the caller saves later. Without a creditcard both
    /// card fields stay null.
    /// </summary>
    public async Task<Payment> CreateAsync(int invoiceId, decimal value, CurrencyTypes currency, DateTimeOffset date, PaymentMethodTypes paymentMethod, string? lrCode = null, Creditcard? creditcard = null, bool saveChanges = true)
    {
        var p = new Payment
        {
            Id = Guid.NewGuid(),
            Currency = currency,
            Date = date,
            InvoiceId = invoiceId,
            LrCode = lrCode,
            PaymentMethod = paymentMethod,
            Value = value,

            // Stores the creditcard brand for later analysis.
            CreditcardBrand = creditcard?.Brand,

            // Store the last 4 digits of the creditcard for easy identification.
            CreditcardDisplayNumber = creditcard?.DisplayNumber.LastNDigits(4)
        };

        dbContext.Payments.Add(p);
        if (saveChanges)
        {
            await dbContext.SaveChangesAsync();
        }

        return p;
    }
}
