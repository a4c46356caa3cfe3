/*
 * Charges an invoice by credit card through a payment gateway in one of three modes chosen by the
 * request's Type: a card already stored for the subscription's gateway customer, a card token, or
 * a new card that is kept only when the charge succeeds. Each mode leads to a gateway charge, then
 * payment confirmation on the gateway invoice, a SaveChangesAsync on the shared AppDbContext, and
 * finally queued background jobs for refetching the gateway invoice, notifications and a receipt.
 * Gateway failures become API errors, and an already-paid failure first reconciles the invoice.
 */
#nullable enable

using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.Payments;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;
public class PaymentService(
    GatewayCustomerRepository gatewayCustomerRepository,
    GatewayCustomerService gatewayCustomerService,
    PaymentGatewayService paymentGatewayService,
    GatewayInvoiceService gatewayInvoiceService,
    ModelConverter mc,
    AppDbContext dbContext,
    BusinessService business,
    ExceptionBuilder exception,
    ILogger<PaymentService> logger,
    IOptions<Configuration.AppGeneralConfig> appGeneralConfig,
    IOptions<Configuration.PaymentGatewayConfig> paymentGatewayConfig,
    SubscriptionService subscriptionService,
    IOptions<Configuration.BillingConfig> billingConfig,
    IJobScheduler jobScheduler)
{
    public async Task<CreditcardModel?> PayInvoiceWithCreditcardAsync(Invoice invoice, CreditcardPayInvoiceRequest request, BillingPlanPriceModel? billingPlanPrice = null, DateTime? dueDate = null)
    {
        // Validation runs before the gateway invoice is fetched or created, so a request missing
        // the sub-object for its Type fails without any gateway work.
        validatePayInvoiceWithCreditcard(request);

        var gatewayInvoice = await gatewayInvoiceService.GetOrCreateAsync(invoice, billingPlanPrice: billingPlanPrice, dueDate: dueDate);
        var creditcardModel = await PayInvoiceWithCreditcardAsync(invoice, gatewayInvoice, request, billingPlanPrice);

        return creditcardModel;
    }
    public async Task<CreditcardModel?> PayInvoiceWithCreditcardAsync(Invoice invoice, GatewayInvoice gatewayInvoice, CreditcardPayInvoiceRequest request, BillingPlanPriceModel? billingPlanPrice = null)
    {
        // The customer is looked up by the invoice's subscription and the gateway that issued the
        // gateway invoice, with its stored cards loaded so the Existing mode can search them.
        var gatewayCustomer = await gatewayCustomerRepository.SelectBySubscriptionAndGatewayWithCreditcardsAsync(invoice.SubscriptionId, gatewayInvoice.PaymentGateway);

        // Only the New mode returns a card model; Existing and Token fall through to return null,
        // as does any Type not listed here.
        switch (request.Type)
        {
            case CreditcardPaymentTypes.Existing:
                await payInvoiceWithExistingCreditcardAsync(gatewayInvoice, gatewayCustomer, request.ExistingCreditcard!, billingPlanPrice?.Total);
                break;
            case CreditcardPaymentTypes.Token:
                await ChargeInvoiceWithCreditcardAsync(gatewayInvoice, gatewayCustomer, tokenCreditcard: request.TokenCreditcard!, billingPlanPrice: billingPlanPrice?.Total);
                break;
            case CreditcardPaymentTypes.New:
                return await createCreditcardAndPayInvoiceAsync(gatewayInvoice, gatewayCustomer, request.NewCreditcard!, billingPlanPrice?.Total);

        }

        return null;
    }

    private async Task payInvoiceWithExistingCreditcardAsync(GatewayInvoice gatewayInvoice, GatewayCustomer gatewayCustomer, ExistingCreditcardRequest request, decimal? billingPlanPrice = null)
    {
        // The card id is searched only among this customer's cards, so an id belonging to another
        // customer is rejected before any charge.
        var creditcard = gatewayCustomer.Creditcards.FirstOrDefault(c => c.Id == request.CreditcardId) ?? throw exception.Api(ErrorCodes.CreditcardBelongToDifferentCustomer);

        await ChargeInvoiceWithCreditcardAsync(gatewayInvoice, gatewayCustomer, creditcard, setAsDefault: request.SetAsDefault, billingPlanPrice: billingPlanPrice);
    }

    private async Task<CreditcardModel> createCreditcardAndPayInvoiceAsync(GatewayInvoice gatewayInvoice, GatewayCustomer gatewayCustomer, CreditcardCreateRequest request, decimal? billingPlanPrice = null)
    {
        if (request.BillingAddress != null)
            subscriptionService.ValidateBillingAddress(request.BillingAddress, true);
       
        // The card is created at the gateway before charging but added to dbContext only after the
        // payment is confirmed, so a failed charge leaves no stored card row.
        var tempCreditcard = await paymentGatewayService.CreateTemporaryCreditcardForCustomerAsync(gatewayCustomer, request.CreditcardToken, request.Description);
        Payment? payment = null;
        try
        {
            payment = await paymentGatewayService.ChargeInvoiceAsync(gatewayInvoice, gatewayCustomer, tempCreditcard, billingPlanPrice: billingPlanPrice);
        }
        catch (PaymentGatewayException e)
        {
            logger.LogError(e, $"Error charging invoice with new creditcard for gateway invoice {gatewayInvoice.Id} and gateway customer {gatewayCustomer.Id}");
            await paymentGatewayService.RemoveCustomerCreditcardAsync(tempCreditcard);
            // handlePaymentGatewayExceptionAsync throws on every path, so execution continues past
            // this block only when ChargeInvoiceAsync returned a payment.
            await handlePaymentGatewayExceptionAsync(gatewayInvoice, e);
        }

        // A payment that comes back but is not valid also removes the temporary card, and its
        // LrCode is passed into the error.
        if (!payment!.IsValid)
        {
            await paymentGatewayService.RemoveCustomerCreditcardAsync(tempCreditcard);
            throw exception.Api(ErrorCodes.PaymentWasNotAuthorized, payment.LrCode);
        }

        var (notifications, issueReceipt) =  await gatewayInvoiceService.ConfirmPaymentForInvoiceAsync(gatewayInvoice, payment);

        // The billing identification is created only after payment confirmation, then attached to
        // the card before the card is added for saving.
        tempCreditcard.BillingIdentificationJsonStorageId = await gatewayCustomerService.CreateBillingIdentificationAsync(request, gatewayCustomer.Subscription);
        dbContext.Creditcards.Add(tempCreditcard);

        if (request.SetAsDefault)
        {
            setCustomerDefaultPaymentMethod(gatewayCustomer, tempCreditcard);
        }

        // One save persists the confirmed payment, the new card and any default-method change
        // together; jobs are queued only after it succeeds.
        await dbContext.SaveChangesAsync();
        enqueueJobsForPaidGatewayInvoice(gatewayInvoice, notifications, issueReceipt);

        return mc.ToModel(tempCreditcard, request.SetAsDefault);
    }


    /// <summary>
    /// Either a stored card or a token is passed; the token's Token string is what reaches the
    /// gateway when no card is given.
    /// </summary>
    public async Task ChargeInvoiceWithCreditcardAsync(GatewayInvoice gatewayInvoice, GatewayCustomer gatewayCustomer, Creditcard? creditcard = null, TokenCreditcardRequest? tokenCreditcard = null, bool setAsDefault = false, decimal? billingPlanPrice = null)
    {
        Payment? payment = null;
        try
        {
            payment = await paymentGatewayService.ChargeInvoiceAsync(gatewayInvoice, gatewayCustomer, creditcard, tokenCreditcard?.Token, billingPlanPrice);
            if (!payment.IsValid)
            {
                // An invalid payment stops here, before confirmation, so nothing is saved and no
                // jobs are queued.
                throw exception.Api(ErrorCodes.PaymentWasNotAuthorized, payment.LrCode);
            }
        }
        catch (PaymentGatewayException e)
        {
            logger.LogError(e, $"Error charging invoice with creditcard for gateway invoice {gatewayInvoice.Id} and gateway customer {gatewayCustomer.Id}");            
            await handlePaymentGatewayExceptionAsync(gatewayInvoice, e);
        }

        // payment is non-null here because the catch block always ends by throwing.
        var (notifications, issueReceipt) = await gatewayInvoiceService.ConfirmPaymentForInvoiceAsync(gatewayInvoice, payment);

        if (setAsDefault && creditcard != null)
        {
            setCustomerDefaultPaymentMethod(gatewayCustomer, creditcard);
        }

        // For token payments the display digits and brand come from the request, since there is no
        // stored card to read them from.
        if (tokenCreditcard != null)
        {
            payment.CreditcardDisplayNumber = tokenCreditcard.LastFourDigits;
            payment.CreditcardBrand = tokenCreditcard.Brand;
        }

        await dbContext.SaveChangesAsync();
        // Queued after the save, so if SaveChangesAsync throws, no refetch, notification or
        // receipt job is queued.
        enqueueJobsForPaidGatewayInvoice(gatewayInvoice, notifications, issueReceipt);
    }

    private void setCustomerDefaultPaymentMethod(GatewayCustomer gatewayCustomer, Creditcard creditcard)
    {
        gatewayCustomer.SelectedCreditcardId = creditcard.Id;
        gatewayCustomer.DefaultPaymentMethodType = PaymentMethodTypes.Creditcard;
    }

    private void enqueueJobsForPaidGatewayInvoice(GatewayInvoice gatewayInvoice, List<Notification> notifications, bool issueReceipt)
    {
        // A refetch of the gateway invoice is always queued after a paid charge; notifications and
        // a receipt follow as ConfirmPaymentForInvoiceAsync decided.
        jobScheduler.Enqueue<IPaymentGatewayJob>(j => j.RunFetchGatewayInvoice(gatewayInvoice.Id, Hangfire.JobCancellationToken.Null));
        notifications.ForEach(n => jobScheduler.Enqueue(n));
        
        if (issueReceipt)
        {
            jobScheduler.Enqueue<IReceiptGatewayJob>(j => j.RunIssueReceipt(gatewayInvoice.InvoiceId, Hangfire.JobCancellationToken.Null));
        }
    }

    /// <summary>
    /// Maps a gateway failure to an API error and always throws; callers rely on this to treat code
    /// after their catch as the success path.
    /// </summary>
    private async Task handlePaymentGatewayExceptionAsync(GatewayInvoice gatewayInvoice, PaymentGatewayException e)
    {
        // When the gateway says the invoice is already paid, the payment is fetched and confirmed
        // locally, and its notifications and receipt job are queued before
        // GatewayInvoiceAlreadyHadPayment is thrown.
        if (e.GatewayErrorTemplate.InvoiceIsAlreadyPaid)
        {
            var (notifications, issueReceipt) = await gatewayInvoiceService.FetchInvoiceAndConfirmPaymentAsync(gatewayInvoice);
            notifications.ForEach(n => jobScheduler.Enqueue(n));
            if (issueReceipt)
            {
                jobScheduler.Enqueue<IReceiptGatewayJob>(j => j.RunIssueReceipt(gatewayInvoice.InvoiceId, Hangfire.JobCancellationToken.Null));
            }
            throw exception.Api(ErrorCodes.GatewayInvoiceAlreadyHadPayment);
        }
        else if (e.GatewayErrorTemplate.CardToken?.Count > 0)
        {
            // A non-empty CardToken entry in the gateway error marks the card itself as rejected,
            // which gets its own error code instead of the generic one.
            throw exception.Api(ErrorCodes.InvalidCreditCardFailed);
        }

        throw exception.Api(ErrorCodes.PaymentGatewayError);
    }


    /// <summary>
    /// Checks only that the sub-object matching Type is present, adding one model error for it; a
    /// Type not listed adds nothing.
    /// </summary>
    private void validatePayInvoiceWithCreditcard(CreditcardPayInvoiceRequest request)
    {
        switch (request.Type)
        {
            case CreditcardPaymentTypes.Token when request.TokenCreditcard == null:
                business.AddModelError(nameof(request.TokenCreditcard), "Token creditcard information is required");
                break;
            case CreditcardPaymentTypes.New when request.NewCreditcard == null:
                business.AddModelError(nameof(request.NewCreditcard), "New creditcard information is required");
                break;
            case CreditcardPaymentTypes.Existing when request.ExistingCreditcard == null:
                business.AddModelError(nameof(request.ExistingCreditcard), "The existing creditcard information is required");
                break;
        }

        // Called even when no error was added, so any errors already recorded on the shared
        // BusinessService are checked here too.
        business.EnsureValidModel();
    }

    /// <summary>
    /// Billing is checked first, so when both billing and the payment gateway are disabled the
    /// error is BillingInactive.
    /// </summary>
    public void EnsureBillingAndPaymentsEnabled()
    {
        if (!billingConfig.Value.Enabled)
            throw exception.Api(ErrorCodes.BillingInactive);

        if (!paymentGatewayConfig.Value.Enabled)
            throw exception.Api(ErrorCodes.PaymentGatewayInactive);
    }
}
