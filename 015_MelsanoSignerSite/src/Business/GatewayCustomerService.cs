/*
 * Manages the payment-gateway customer linked to a subscription. It attaches and removes credit
 * cards, sets the default payment method, and sends billing information to the gateway. A card's
 * billing identification is stored as UTF-8 JSON in blob storage under a new GUID, and that id is
 * handed to the gateway service. If creating or updating the gateway customer fails, the converted
 * error model is saved as a blob and its id is kept on the customer, so
 * ValidateGatewayCustomerAsync can return those errors later without calling the gateway. Entity
 * changes are committed through SaveChangesAsync on the injected AppDbContext.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Payments;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{
    public class GatewayCustomerService
    {
        private readonly AppDbContext dbContext;
        private readonly GatewayCustomerRepository gatewayCustomerRepository;
        private readonly PaymentGatewayService paymentGatewayService;
        private readonly SubscriptionService subscriptionService;
        private readonly ModelConverter mc;
        private readonly Melsano.Commons.BlobStorage.IBlobStorage<BlobStorageFolders> blobStorage;
        private readonly ExceptionBuilder exception;
        private readonly ILogger<GatewayCustomerService> logger;
        private readonly InvoiceRepository invoiceRepository;
        private readonly PaymentGatewayConfig paymentGatewayOptions;

        public GatewayCustomerService(AppDbContext dbContext, GatewayCustomerRepository gatewayCustomerRepository, PaymentGatewayService paymentGatewayService, SubscriptionService subscriptionService, ModelConverter mc, Melsano.Commons.BlobStorage.IBlobStorage<BlobStorageFolders> blobStorage, IOptions<PaymentGatewayConfig> paymentGatewayOptions, ExceptionBuilder exception, ILogger<GatewayCustomerService> logger, InvoiceRepository invoiceRepository)
        {
            this.dbContext = dbContext;
            this.gatewayCustomerRepository = gatewayCustomerRepository;
            this.paymentGatewayService = paymentGatewayService;
            this.subscriptionService = subscriptionService;
            this.mc = mc;
            this.blobStorage = blobStorage;
            this.exception = exception;
            this.logger = logger;
            this.invoiceRepository = invoiceRepository;
            // The options value is read once here; its Gateway setting is used when
            // CreateOrUpdateCustomerOnGatewayAsync has to create a missing customer row.
            this.paymentGatewayOptions = paymentGatewayOptions.Value;
        }

        #region Creditcards

        /// <summary>
        /// Stores the billing identification blob first, then asks the gateway service to register
        /// the card token with that blob id. saveChanges is forwarded so a caller can postpone the
        /// commit. On a gateway failure the error is logged and the stored blob id is passed for
        /// removal. An error reported against the card token maps to a card-token API error; any
        /// other failure maps to the generic gateway error.
        /// </summary>
        public async Task<Creditcard> CreateCreditcardAsync(Subscription subscription, CreditcardCreateRequest request, bool saveChanges = true)
        {
            var gatewayCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayAsync(subscription.Id);
            string billingIdentificationJsonStorageId = await CreateBillingIdentificationAsync(request, subscription);

            try
            {
                return await paymentGatewayService.CreateCustomerCreditcardAsync(gatewayCustomer, request.CreditcardToken, billingIdentificationJsonStorageId, request.SetAsDefault, null, saveChanges);
            }
            catch (PaymentGatewayException e)
            {
                logger.LogError(e, $"Error creating creditcard for subscription {subscription.Id}");
                if (!string.IsNullOrEmpty(billingIdentificationJsonStorageId))
                {
                    await removeBillingAddressAsync(billingIdentificationJsonStorageId);
                }
                // When CardToken is null, ?.Count > 0 evaluates to false, so the failure falls
                // through to the generic gateway error.
                if (e.GatewayErrorTemplate.CardToken?.Count > 0)
                {
                    throw exception.Api(ErrorCodes.PaymentGatewayCreditcardCreateInvalidCardToken);
                }
                throw exception.Api(ErrorCodes.PaymentGatewayError);
            }
        }

        /// <summary>
        /// Loads the customer together with its cards and searches only that collection. A card id
        /// belonging to another subscription therefore gives the not-found error rather than
        /// deleting someone else's card.
        /// </summary>
        public async Task RemoveCreditcardAsync(Subscription subscription, Guid creditcardId)
        {
            var gatewayCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayWithCreditcardsAsync(subscription.Id);
            // If Creditcards is null, ?. yields null, which leads to the not-found error instead
            // of a NullReferenceException.
            var creditcard = gatewayCustomer.Creditcards?.FirstOrDefault(c => c.Id == creditcardId);
            if (creditcard == null)
            {
                throw exception.Api(ErrorCodes.PaymentGatewayCreditcardNotFound);
            }
            try
            {
                // The blob is removed before the database commit. If SaveChangesAsync then fails,
                // the card row remains but its blob is already gone.
                if (!string.IsNullOrEmpty(creditcard.BillingIdentificationJsonStorageId))
                {
                    await removeBillingAddressAsync(creditcard.BillingIdentificationJsonStorageId);
                }
                // Clearing both the selection and the default type keeps the customer from
                // pointing at a deleted card. Both changes are committed by the same
                // SaveChangesAsync call as the removal.
                if (gatewayCustomer.SelectedCreditcardId == creditcard.Id)
                {
                    gatewayCustomer.SelectedCreditcardId = null;
                    gatewayCustomer.DefaultPaymentMethodType = null;
                }
                dbContext.Creditcards.Remove(creditcard);
                await dbContext.SaveChangesAsync();
            }
            catch (PaymentGatewayException e)
            {
                logger.LogError(e, $"Error removing creditcard {creditcardId} from subscription {subscription.Id}");
                throw exception.Api(ErrorCodes.PaymentGatewayError);
            }
        }
        #endregion

        public async Task<PaymentMethodModel> GetDefaultPaymentMethodForSubscriptionAsync(Guid subscriptionId)
        {
            // The repository method that also loads the selected card is used here, so the
            // converter can read that card when building the model.
            var gatewayCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayWithSelectedCreditcardAsync(subscriptionId);
            return mc.ToPaymentMethodModel(gatewayCustomer);
        }

        #region Billing

        /// <summary>
        /// Uses the request's address when one is given. Otherwise it falls back to the
        /// subscription's stored billing information; for example, a request with BillingAddress
        /// null takes the GetBillingInformationAsync path. Validation runs before anything is
        /// written, so invalid data throws and no blob is created. The returned value is the blob
        /// key.
        /// </summary>
        public async Task<string> CreateBillingIdentificationAsync(CreditcardCreateRequest request, Subscription subscription)
        {
            Api.Billing.BillingIdentificationModel model;
            if (request.BillingAddress != null)
            {
                model = new(request.Type, request.BillingAddress, request.Individual, request.Company);
            }
            else
            {
                var billingInformationModel = await subscriptionService.GetBillingInformationAsync(subscription);
                model = new(request.Type, billingInformationModel, request.Individual, request.Company);
            }
            subscriptionService.ValidateBillingIdentification(model, true);
            var billingJson = JsonConvert.SerializeObject(model);
            // A fresh GUID per call means repeated card creations never overwrite each other's
            // stored JSON.
            string storageJsonId = Guid.NewGuid().ToString();
            await blobStorage.PutAsync(BlobStorageFolders.BillingIdentificationJson, storageJsonId, System.Text.Encoding.UTF8.GetBytes(billingJson)); ;
            return storageJsonId;
        }

        /// <summary>
        /// DeleteIfExistsAsync does not fail when the blob is already absent, so callers can call
        /// this without checking first.
        /// </summary>
        private async Task removeBillingAddressAsync(string storageJsonId)
        {
            await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.BillingAddressJson, storageJsonId);
        }
        #endregion

        #region Default payment

        /// <summary>
        /// The card is checked against the customer's own cards only when the requested type is
        /// Creditcard. Otherwise the request's CreditcardId is stored without any check.
        /// </summary>
        public async Task UpdateDefaultPaymentMethodAsync(Subscription subscription, UpdateDefaultPaymentMethodRequest request)
        {
            var gatewayCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayWithCreditcardsAsync(subscription.Id);
            //validate params
            if (request.Type == PaymentMethodTypes.Creditcard && !gatewayCustomer.Creditcards.Any(c => c.Id == request.CreditcardId))
            {
                throw exception.Api(ErrorCodes.PaymentGatewayCreditcardNotFound);
            }
            gatewayCustomer.DefaultPaymentMethodType = request.Type;
            // CreditcardId is copied even when Type is not Creditcard.
            gatewayCustomer.SelectedCreditcardId = request.CreditcardId;
            //update closed invoice not payed yet
            var closedInvoices = await invoiceRepository.SelectClosedInvoicesAsync(subscription.Id);
            // One SaveChangesAsync commits the customer change together with any invoice changes
            // that dbContext is tracking.
            closedInvoices.ForEach(i => { i.SelectedPaymentMethod = request.Type; });

            await dbContext.SaveChangesAsync();
        }
        #endregion

        /// <summary>
        /// Validates locally, pushes the data to the gateway, and persists it on the subscription
        /// only if the returned model raises none of the three address flags. The flags are checked
        /// in the order neighborhood, zip code, street, and the first one set decides which error
        /// is thrown. Gateway errors other than these flags do not stop the local update.
        /// </summary>
        public async Task UpdateBillingInformationForSubscriptionAsync(Subscription subscription, BillingInformationModel billingInformation)
        {
            subscriptionService.ValidateBillingInformation(billingInformation);
            var gatewayCustomer = await CreateOrUpdateCustomerOnGatewayAsync(subscription, billingInformation);
            if (gatewayCustomer.InvalidNeighborhood == true)
            {
                throw exception.Api(ErrorCodes.PaymentGatewayCustomerInvalidNeighborhood, new { neighborhood = billingInformation.Neighborhood });
            }
            if (gatewayCustomer.InvalidZipCode == true)
            {
                throw exception.Api(ErrorCodes.PaymentGatewayCustomerInvalidZipCode, new { zipcode = billingInformation.ZipCode });
            }
            if (gatewayCustomer.InvalidStreet == true)
            {
                throw exception.Api(ErrorCodes.PaymentGatewayCustomerInvalidStreet, new { street = billingInformation.StreetAddress });
            }
            await subscriptionService.UpdateBillingInformationAsync(subscription, billingInformation);
        }

        /// <summary>
        /// A stored gateway key returns valid at once, without reading billing information.
        /// Otherwise the checks run in this order: missing billing information, missing city code,
        /// no customer row, then stored gateway errors. A customer row with no key and no stored
        /// errors ends in an API exception.
        /// </summary>
        public async Task<GatewayCustomerValidateModel> ValidateGatewayCustomerAsync(Subscription subscription)
        {
            var gatewayCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayAsync(subscription.Id);
            if (!string.IsNullOrEmpty(gatewayCustomer?.GatewayCustomerKey))
            {
                return new GatewayCustomerValidateModel { IsValid = true };
            }
            var billingInformation = await subscriptionService.GetBillingInformationAsync(subscription);
            if (billingInformation == null)
            {
                return new GatewayCustomerValidateModel { EmptyBillingInformation = true };
            }
            if (string.IsNullOrEmpty(billingInformation.CityCode))
            {
                return new GatewayCustomerValidateModel { EmptyCityCode = true };
            }
            if (gatewayCustomer == null)
            {
                return new GatewayCustomerValidateModel { GatewayCustomerNotCreated = true };
            }
            if (!string.IsNullOrEmpty(gatewayCustomer.ErrorsGatewayJsonBlobStorageId))
            {
                return await GetErrorsGatewayBlobStorageAsync(gatewayCustomer);
            }
            else
            {
                throw exception.Api(ErrorCodes.PaymentGatewayCustomerFound);
            }
        }

        /// <summary>
        /// Creates the local customer row if it is missing; a new row has no gateway key. Whether a
        /// key is present then decides between an update and a create on the gateway.
        /// </summary>
        public async Task<GatewayCustomerValidateModel> CreateOrUpdateCustomerOnGatewayAsync(Subscription subscription, BillingInformationModel billingInformation)
        {
            var gatewayCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayAsync(subscription.Id);
            if (gatewayCustomer == null)
            {
                gatewayCustomer = await gatewayCustomerRepository.CreateAsync(paymentGatewayOptions.Gateway, subscription.Id, null);
            }
            bool gatewayCustomerCreated = !string.IsNullOrEmpty(gatewayCustomer.GatewayCustomerKey);
            try
            {
                if (gatewayCustomerCreated)
                {
                    await paymentGatewayService.UpdateCustomerAsync(gatewayCustomer, billingInformation);
                }
                else
                {
                    // The returned key is assigned to the tracked entity and persisted by the
                    // SaveChangesAsync that follows.
                    gatewayCustomer.GatewayCustomerKey = await paymentGatewayService.CreateCustomerAsync(subscription.Id, billingInformation);
                }
                var oldErrorsGatewayJsonBlobStorageId = gatewayCustomer.ErrorsGatewayJsonBlobStorageId;
                gatewayCustomer.ErrorsGatewayJsonBlobStorageId = null;
                await dbContext.SaveChangesAsync();
                // The old error blob is deleted only after the commit that clears its id. The row
                // therefore never keeps a reference to a blob that has already been deleted.
                if (!string.IsNullOrEmpty(oldErrorsGatewayJsonBlobStorageId))
                {
                    await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.GatewayCustomerErrorsJson, oldErrorsGatewayJsonBlobStorageId);
                }
                return new GatewayCustomerValidateModel
                {
                    IsValid = true
                };
            }
            catch (PaymentGatewayException e)
            {
                logger.LogError(e, $"Error creating or updating customer on gateway for subscription {subscription.Id} and gateway customer {gatewayCustomer.Id}");
                var gatewayErrors = e.GatewayErrorTemplate;
                var gatewayCustomerValidateModel = mc.ToModel(gatewayErrors);
                var json = JsonConvert.SerializeObject(gatewayCustomerValidateModel);
                bool saveChanges = false;
                // An existing error blob id is reused, so its content is overwritten. Only a newly
                // assigned id needs a database save, because otherwise only the blob content
                // changes.
                if (string.IsNullOrEmpty(gatewayCustomer.ErrorsGatewayJsonBlobStorageId))
                {
                    gatewayCustomer.ErrorsGatewayJsonBlobStorageId = Guid.NewGuid().ToString();
                    saveChanges = true;
                }
                // The blob is written before the new id is saved. If PutAsync fails, the id never
                // reaches the database without content behind it.
                await blobStorage.PutAsync(BlobStorageFolders.GatewayCustomerErrorsJson, gatewayCustomer.ErrorsGatewayJsonBlobStorageId, System.Text.Encoding.UTF8.GetBytes(json)); ;
                if (saveChanges)
                {
                    await dbContext.SaveChangesAsync();
                }
                return gatewayCustomerValidateModel;
            }
        }

        /// <summary>
        /// Returns null when no error blob is recorded. Otherwise it decodes the UTF-8 JSON written
        /// by CreateOrUpdateCustomerOnGatewayAsync back into the validation model.
        /// </summary>
        public async Task<GatewayCustomerValidateModel> GetErrorsGatewayBlobStorageAsync(GatewayCustomer customerPayment)
        {
            if (string.IsNullOrEmpty(customerPayment.ErrorsGatewayJsonBlobStorageId))
            {
                return null;
            }
            var json = System.Text.Encoding.UTF8.GetString(await blobStorage.GetAsync(BlobStorageFolders.GatewayCustomerErrorsJson, customerPayment.ErrorsGatewayJsonBlobStorageId));
            return JsonConvert.DeserializeObject<GatewayCustomerValidateModel>(json);
        }
    }
}
