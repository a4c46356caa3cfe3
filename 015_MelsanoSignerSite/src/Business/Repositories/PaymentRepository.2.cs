/*
 * Reads and creates payment records for invoices. Every read goes through addIncludes, so returned
 * payments carry their invoice and that invoice's gateway invoices. CreateAsync can defer saving
 * so that a caller can batch several changes into one SaveChanges.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class PaymentRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;

        public PaymentRepository(AppDbContext dbContext, ExceptionBuilder exception)
        {
            this.dbContext = dbContext;
            this.exception = exception;
        }

        /// <summary>
        /// Eager-loads Invoice and then its GatewayInvoices, so callers can read them without
        /// further queries.
        /// </summary>
        private IQueryable<Payment> addIncludes(IQueryable<Payment> query)
        {
            return query.Include(p => p.Invoice)
                .ThenInclude(i => i.GatewayInvoices);
        }

        /// <summary>
        /// Throws PAYMENT_NOT_FOUND_BY_ID with the id instead of returning null.
        /// </summary>
        public async Task<Payment> SelectByIdAsync(Guid id)
        {
            var query = dbContext.Payments.Where(d => d.Id == id);
            var unit = await addIncludes(query).FirstOrDefaultAsync();
            return unit ?? throw exception.Api(ErrorCodes.PAYMENT_NOT_FOUND_BY_ID, new { paymentId = id });
        }

        public async Task<List<Payment>> SelectByInvoiceAsync(int invoiceId)
        {
            var query = dbContext.Payments.Where(d => d.InvoiceId == invoiceId);
            return await addIncludes(query).ToListAsync();
        }

        /// <summary>
        /// Loads every payment of the invoice and filters on IsValid in memory. There is no
        /// ordering, so if several payments are valid, which one is returned is not fixed. Returns
        /// null when none is valid.
        /// </summary>
        public async Task<Payment?> SelectValidPaymentForInvoiceAsync(int invoiceId)
        {
            var payments = await SelectByInvoiceAsync(invoiceId);
            return payments.FirstOrDefault(p => p.IsValid);
        }

        /// <summary>
        /// With saveChanges set to false the payment is only tracked, and it is written by the
        /// caller's next SaveChanges.
        /// </summary>
        public async Task<Payment> CreateAsync(int invoiceId, decimal value, CurrencyTypes currency,
            DateTimeOffset date, PaymentMethodTypes paymentMethod, string? lrCode = null,
            Creditcard? creditcard = null, bool saveChanges = true)
        {
            // A null creditcard leaves both card fields null. Otherwise only the result of
            // LastNDigits(4) on the display number is stored, not the full number.
            var payment = new Payment
            {
                Id = Guid.NewGuid(),
                Currency = currency,
                Date = date,
                InvoiceId = invoiceId,
                LrCode = lrCode,
                PaymentMethod = paymentMethod,
                Value = value,
                CreditcardBrand = creditcard?.Brand,
                CreditcardDisplayNumber = creditcard?.DisplayNumber.LastNDigits(4),
            };

            dbContext.Payments.Add(payment);
            if (saveChanges)
                await dbContext.SaveChangesAsync();
            return payment;
        }
    }
}
