/*
 * Reads and creates GatewayInvoice records, each linked to an Invoice, through AppDbContext. Both
 * lookups go through addIncludes, which loads the Invoice with its Subscription and Owner plus the
 * BillingPlan. Both throw DUE_INVOICE_NOT_FOUND with no details when nothing matches. CreateAsync
 * builds a new invoice in CREATED status and saves it unless the caller asks to defer saving.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class GatewayInvoiceRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ModelConverter mc;
        private readonly ExceptionBuilder exception;

        public GatewayInvoiceRepository(AppDbContext dbContext, ModelConverter mc, ExceptionBuilder exception)
        {
            this.dbContext = dbContext;
            this.mc = mc;
            this.exception = exception;
        }

        private IQueryable<GatewayInvoice> addIncludes(IQueryable<GatewayInvoice> query)
        {
            // The null-forgiving operators let the chain continue into Subscription and Owner. A
            // missing Invoice or Subscription just leaves the deeper navigation unloaded.
            return query
                .Include(i  => i.Invoice)
                    .ThenInclude(i => i!.Subscription)
                        .ThenInclude(s => s!.Owner)
                .Include(g => g.BillingPlan);
        }

        public async Task<GatewayInvoice> SelectByIdAsync(Guid id)
        {
            IQueryable<GatewayInvoice> query = dbContext.GatewayInvoices.Where(d => d.Id == id);
            GatewayInvoice? gatewayInvoice = await addIncludes(query)
                .FirstOrDefaultAsync();
            return gatewayInvoice ??
                throw exception.Api(ErrorCodes.DUE_INVOICE_NOT_FOUND, null);
        }

        public async Task<GatewayInvoice> SelectByGatewayKeyAsync(PaymentGatewayTypes paymentGateway, string gatewayKey)
        {
            // The key is matched together with the gateway code, so the same key recorded under
            // another gateway is not returned.
            string paymentGatewayCode = EnumEncoding.GetCode(paymentGateway);
            IQueryable<GatewayInvoice> query = dbContext.GatewayInvoices.Where(i => i.GatewayInvoiceKey == gatewayKey && i.PaymentGatewayCode == paymentGatewayCode);
            GatewayInvoice? gatewayInvoice = await addIncludes(query)
                .FirstOrDefaultAsync();
            return gatewayInvoice ??
                throw exception.Api(ErrorCodes.DUE_INVOICE_NOT_FOUND, null);
        }

        /// <summary>
        /// Bank slip and PIX data are optional and stored as given, with files referenced by
        /// storage id and MIME type rather than by content. Discount and additionalCharges default
        /// to zero, and billingPlanId defaults to none.
        /// </summary>
        public async Task<GatewayInvoice> CreateAsync(decimal value, Invoice invoice, PaymentGatewayTypes paymentGateway, DateTime dueDate, string gatewayInvoiceKey, string? gatewayAccountKey, string? bankSlipDigitableLine, string? bankSlipStorageId, string? bankSlipMimeType, string? pixQrStorageId, string? pixQrMimeType, string? pixText, Guid? billingPlanId = null, bool saveChanges = true, decimal discount = 0m, decimal additionalCharges = 0m)
        {
            GatewayInvoice gatewayInvoice = new()
            {
                Id = Guid.NewGuid(),
                Value = value,
                BankSlipStorageId = bankSlipStorageId,
                CreationDate = DateTimeOffset.Now,
                UpdateDate = DateTimeOffset.Now,
                GatewayAccountKey = gatewayAccountKey,
                GatewayInvoiceKey = gatewayInvoiceKey,
                Invoice = invoice,
                DueDate = dueDate,
                PaymentGateway = paymentGateway,
                PixQrStorageId = pixQrStorageId,
                PixQrMimeType = pixQrMimeType,
                Status = GatewayInvoiceStatus.CREATED,
                BankSlipDigitableLine = bankSlipDigitableLine,
                BankSlipMimeType = bankSlipMimeType,
                PixText = pixText,
                BillingPlanId = billingPlanId,
                Discount = discount,
                AdditionalCharges = additionalCharges
            };
            dbContext.GatewayInvoices.Add(gatewayInvoice);
            // With saveChanges false the invoice is only added to the context, so a caller can
            // save it together with other changes in one SaveChangesAsync call.
            if (saveChanges)
            {
                await dbContext.SaveChangesAsync();
            }
            return gatewayInvoice;
        }
    }
}
