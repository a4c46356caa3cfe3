/*
 * Implements the Iugu side of the payment gateway abstraction. It turns site entities into Iugu
 * requests through IuguConverter and IIuguService, then records the results through the
 * repositories and the shared AppDbContext. Creating an invoice sends a single line item,
 * downloads the bank slip PDF and the Pix QR image, stores both in blob storage and only then
 * persists a GatewayInvoice. Fetching changes status, tax and refund fields on the tracked entity
 * without saving, so the caller must save. Card methods call Iugu before touching local data, so
 * if the remote call throws, the repository is never reached.
 */
using Hangfire;
using iugu.net.Entity;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.Payments.Settings;
using Melsano.Spa.Engine.Configuration;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    public class IuguGatewayProvider : IPaymentGatewayProvider
    {
        /// <summary>
        /// Used only to commit the card and default-card changes together in
        /// CreateCustomerCreditcardAsync.
        /// </summary>
        private readonly AppDbContext _dbContext;
        private readonly CreditcardRepository _creditcardRepository;
        private readonly PaymentRepository _paymentRepository;
        private readonly IPaymentGatewaySettingsProvider _paymentGatewaySettings;
        private readonly BlobStorage _blobStorage;
        private readonly GatewayInvoiceRepository _gatewayInvoiceRepository;
        private readonly IIuguService _iuguService;
        private readonly IuguConverter _iuguConverter;
        private readonly IOptions<GeneralConfig> _generalConfig;
        private readonly ITimeService _timeService;

        public IuguGatewayProvider(AppDbContext dbContext,
            CreditcardRepository creditcardRepository,
            PaymentRepository paymentRepository,
            IPaymentGatewaySettingsProvider paymentGatewaySettings,
            BlobStorage blobStorage,
            GatewayInvoiceRepository gatewayInvoiceRepository,
            IIuguService iuguService,
            IuguConverter iuguConverter,
            IOptions<GeneralConfig> generalConfig,
            ITimeService timeService)
        {
            _dbContext = dbContext;
            _creditcardRepository = creditcardRepository;
            _paymentRepository = paymentRepository;
            _paymentGatewaySettings = paymentGatewaySettings;
            _blobStorage = blobStorage;
            _gatewayInvoiceRepository = gatewayInvoiceRepository;
            _iuguService = iuguService;
            _iuguConverter = iuguConverter;
            _generalConfig = generalConfig;
            _timeService = timeService;
        }

        public PaymentGatewayTypes Gateway => PaymentGatewayTypes.Iugu;

        /// <summary>
        /// Read through the settings provider on every access instead of being cached in this
        /// instance.
        /// </summary>
        public int CloseInvoiceJobDelayInSeconds => _paymentGatewaySettings.Get().Iugu.CloseInvoiceJobDelayInSeconds;

        /// <summary>
        /// Creates the customer at Iugu and returns the key Iugu assigns, which callers keep as the
        /// gateway customer key.
        /// </summary>
        public async Task<string> CreateCustomerAsync(Guid subscriptionId, BillingInformationModel billingInformation)
        {
            var customerRequestMessage = _iuguConverter.ToCustomerRequest(billingInformation);

            // This replaces any custom variables set by the converter, so the Iugu customer
            // carries only the subscription id.
            customerRequestMessage.CustomVariables = new List<CustomVariables>
            {
                new()
                {
                    name = "subscriptionId",
                    value = subscriptionId.ToString()
                }
            };

            var customerKey = await _iuguService.CreateCustomerAsync(customerRequestMessage);

            return customerKey;
        }

        /// <summary>
        /// No custom variables are attached here, and IuguService.UpdateCustomerAsync copies only
        /// name, email, document and address fields anyway.
        /// </summary>
        public async Task UpdateCustomerAsync(string gatewayCustomerKey, BillingInformationModel billingInformation)
        {
            var customerRequestMessage = _iuguConverter.ToCustomerRequest(billingInformation);
            await _iuguService.UpdateCustomerAsync(gatewayCustomerKey, customerRequestMessage);
        }

        public async Task<GatewayInvoice> CreateInvoiceAsync(Invoice invoice, DateTime dueDate, string gatewayCustomerKey, 
            BillingInformationModel billingInformation, 
            bool saveChanges,
            BillingPlanPriceModel? billingPlanPrice = null)
        {

            // An empty or null configured product name falls back to the site name, so the item
            // description is taken from configuration either way.
            var productName = _paymentGatewaySettings.Get().General.InvoiceProductName;
            if (string.IsNullOrEmpty(productName))
            {
                productName = _generalConfig.Value.SiteName;
            }

            // A plan price, when given, replaces the invoice's own value both in the item sent to
            // Iugu and in the stored gateway invoice.
            var invoiceValue = billingPlanPrice?.Total ?? invoice.Value;

            var items = new List<Item>
            {
                new()
                {
                    // Iugu takes cents, and the cast drops any fraction of a cent: 49.90 becomes
                    // 4990, 19.999 becomes 1999.
                    price_cents = (int)(invoiceValue * 100),
                    description = productName,
                    quantity = 1,
                },
            };
            var addressModel = _iuguConverter.ToAddressModel(billingInformation);

            // The order matters: the bank slip and Pix documents are fetched from URLs that come
            // back in the created invoice, and each fetch is a separate throttled request.
            var response = await _iuguService.CreateInvoiceAsync(gatewayCustomerKey, invoice.Id, dueDate, items, addressModel);
            var bankSlipResponse = await _iuguService.GetBankSlipPdf(response);
            var pixQrResponse = await _iuguService.GetPixQrCode(response);

            // May be null when the response has no Content-Type header, and it is stored as is.
            var bankSlipMimeType = bankSlipResponse.Content?.Headers?.ContentType?.MediaType;
            var pixQrMimeType = pixQrResponse.Content?.Headers?.ContentType?.MediaType;

            // save bank slip pdf on blob storage
            var bankSlipStorageId = Guid.NewGuid().ToString();
            // The random GUID becomes the blob key, which is saved on the gateway invoice so the
            // file can be found again.
            await _blobStorage.PutAsync(BlobStorageFolders.BankSlip, bankSlipStorageId,
                await bankSlipResponse.Content.ReadAsStreamAsync());

            // save pix qr image on blob storage
            var pixQrStorageId = Guid.NewGuid().ToString();
            await _blobStorage.PutAsync(BlobStorageFolders.PixQr, pixQrStorageId,
                await pixQrResponse.Content.ReadAsStreamAsync());

            // Discount and additional charges fall back to zero without a plan price, and
            // saveChanges is passed on so the caller decides when to commit.
            var gatewayInvoice = await _gatewayInvoiceRepository.CreateAsync(
                invoiceValue,
                invoice,
                PaymentGatewayTypes.Iugu,
                dueDate,
                response.id,
                _paymentGatewaySettings.Get().Iugu.AccountId,
                response.bank_slip.digitable_line,
                bankSlipStorageId,
                bankSlipMimeType,
                pixQrStorageId,
                pixQrMimeType,
                response.Pix.QrCodeText,
                billingPlanPrice?.Id,
                saveChanges,
                billingPlanPrice?.Discount ?? 0.0m,
                billingPlanPrice?.AdditionalCharges ?? 0.0m);

            return gatewayInvoice;
        }

        /// <summary>
        /// Syncs one gateway invoice with Iugu and returns the payment date, method and amount only
        /// when Iugu reports it as paid.
        /// </summary>
        public async Task<(DateTimeOffset? paymentMethodDate, PaymentMethodTypes? paymentMethodType, decimal totalPaid)> FetchInvoiceAndPaymentAsync(GatewayInvoice gatewayInvoice)
        {
            var nowDateTimeOffset = _timeService.GetDateNow();
            // Only the calendar day of the converted current time is kept, so repeated fetches on
            // the same day give the same FetchDate.
            gatewayInvoice.FetchDate = new DateTimeOffset(nowDateTimeOffset.ToDefaultTimeZone(_generalConfig).Date);
            gatewayInvoice.UpdateDate = _timeService.GetDateNow();
            var invoice = gatewayInvoice.Invoice;
            // Captured before the status is overwritten so that a payment is counted only once. If
            // an invoice of 100 is fetched twice after payment, TotalPaid rises to 100 on the
            // first fetch and stays at 100 on the second.
            var wasAlreadyPaid = gatewayInvoice.Status == GatewayInvoiceStatus.Paid;

            var gatewayInvoiceModel = await _iuguService.GetInvoiceAsync(gatewayInvoice.GatewayInvoiceKey);

            gatewayInvoice.Status = _iuguConverter.GetInvoiceStatus(gatewayInvoiceModel.status);

            if (gatewayInvoice.Status == GatewayInvoiceStatus.Paid)
            {
                var paymentDate = gatewayInvoiceModel.paid_at;
                var paymentMethod = _iuguConverter.GetPaymentMethod(gatewayInvoiceModel.PaymentMethod);
                // Cents converted back to currency, e.g. 4990 becomes 49.90.
                var totalPaid = gatewayInvoiceModel.total_cents / 100.0m;
                gatewayInvoice.TaxValue = gatewayInvoiceModel.taxes_paid_cents / 100.0m;

                if (!wasAlreadyPaid)
                {
                    invoice.TotalPaid += totalPaid;
                }

                // Payment details are returned on every paid fetch, even when TotalPaid was not
                // increased this time.
                return (paymentDate, paymentMethod, totalPaid);
            }
            else if(gatewayInvoice.Status == GatewayInvoiceStatus.Refunded)
            {
                // Refund date and amount are filled only when Iugu sends a refunded amount, while
                // the status is set to Refunded either way.
                if (gatewayInvoiceModel.refunded_cents != null)
                {
                    gatewayInvoice.RefundDate = gatewayInvoiceModel.refunded_at_iso;
                    gatewayInvoice.TotalRefunded = gatewayInvoiceModel.refunded_cents.Value / 100.0m;
                }
            }

            // Any status other than paid returns no payment data, and the field changes made above
            // are still left for the caller to save.
            return (null, null, 0.0m);
        }

        /// <summary>
        /// Iugu receives the description after IuguService replaces an empty one with a
        /// placeholder, but the local record keeps the description exactly as passed in.
        /// </summary>
        public async Task<Creditcard> CreateCustomerCreditcardAsync(
            GatewayCustomer gatewayCustomer, 
            string cardToken, 
            bool saveChanges,
            string? billingAddressJsonStorageId = null,
            bool setAsDefault = false,
            string? description = null)
        {
            var paymentMethodModel = await _iuguService.CreatePaymentMethodAsync(gatewayCustomer.GatewayCustomerKey, cardToken, description);
            var data = paymentMethodModel.data;
            var brand = _iuguConverter.GetBrandCard(data.brand);

            // The repository is told not to save (last argument false), so the card and the
            // default selection below can be committed in one SaveChangesAsync.
            var creditcard = await _creditcardRepository.CreateAsync(
                gatewayCustomer.Id, 
                data.HolderName,
                data.Month,
                data.Year,
                paymentMethodModel.id, 
                brand, 
                data.display_number,
                description,
                billingAddressJsonStorageId,
                false);

            if(setAsDefault)
            {
                gatewayCustomer.SelectedCreditcardId = creditcard.Id;
                gatewayCustomer.DefaultPaymentMethodType = PaymentMethodTypes.Creditcard;
            }

            if (saveChanges)
            {
                await _dbContext.SaveChangesAsync();
            }

            return creditcard;
        }

        /// <summary>
        /// Registers the card at Iugu but neither adds the entity to the context nor saves it; the
        /// returned object is built in memory with a fresh id, and the display number goes through
        /// LastNDigits(4).
        /// </summary>
        public async Task<Creditcard> CreateTemporaryCreditcardForCustomerAsync(GatewayCustomer gatewayCustomer, string cardToken, string? description = null)
        {
            var paymentMethodModel = await _iuguService.CreatePaymentMethodAsync(gatewayCustomer.GatewayCustomerKey, cardToken, description);
            var data = paymentMethodModel.data;
            var brand = _iuguConverter.GetBrandCard(data.brand);

            return new Creditcard()
            {
                Id = Guid.NewGuid(),
                Brand = brand,
                Description = description,
                DisplayNumber = data.display_number.LastNDigits(4),
                GatewayKey = paymentMethodModel.id,
                HolderName = data.HolderName,
                Month = data.Month,
                Year = data.Year,
                GatewayCustomerId = gatewayCustomer.Id,
                GatewayCustomer = gatewayCustomer,
            };
        }

        public async Task RemoveCustomerCreditcardAsync(Creditcard creditcard)
        {
            // The card's GatewayCustomer navigation must be loaded, because its key is read here.
            // Only the Iugu payment method is deleted, and the local card row is not changed.
            var gatewayCustomer = creditcard.GatewayCustomer;

            await _iuguService.RemovePaymentMethodAsync(gatewayCustomer.GatewayCustomerKey, creditcard.GatewayKey);
        }

        /// <summary>
        /// The saved card's gateway key and the one-time token are both passed on, and either can
        /// be null. A plain decimal billingPlanPrice overrides invoice.Value as the recorded
        /// amount.
        /// </summary>
        public async Task<Payment> ChargeInvoiceAsync(GatewayInvoice gatewayInvoice,
            GatewayCustomer gatewayCustomer, 
            Creditcard? creditcard = null,
            string? token = null,
            decimal? billingPlanPrice = null)
        {
            var invoice = gatewayInvoice.Invoice;
            
            var customerKey = gatewayCustomer.GatewayCustomerKey;
            var invoiceKey = gatewayInvoice.GatewayInvoiceKey;

            var response = await _iuguService.ChargeInvoiceAsync(invoiceKey, customerKey, creditcard?.GatewayKey, token);
            
            // A payment is recorded for every charge call that does not throw, with the response's
            // LrCode stored as returned.
            var payment = await _paymentRepository
                .CreateAsync(
                    invoice.Id,
                    billingPlanPrice ?? invoice.Value,
                    CurrencyTypes.BRL,
                    _timeService.GetDateNow(), 
                    PaymentMethodTypes.Creditcard, 
                    response.LrCode, 
                    creditcard, 
                    true);

            return payment;
        }

        public async Task CancelInvoiceAsync(GatewayInvoice gatewayInvoice)
        {
            // Cancels only at Iugu, and no local invoice field is changed here.
            await _iuguService.CancelInvoiceAsync(gatewayInvoice.GatewayInvoiceKey);
        }
    }
}
