/*
 * Manages billing plans and how a subscription moves between them. Administrators create, update
 * and soft-delete plans, while subscribers price, hire, pay for or cancel a plan change. Hiring
 * records the chosen plan in the subscription's PendingBillingPlanId. The plan is then either
 * charged through the payment service or, when the prorated total is under the gateway minimum,
 * confirmed at once. Prices come from calculateBillingPlanPrice, which prorates the plan price to
 * the rest of the month and subtracts accumulated credits. Changes go through the shared
 * AppDbContext and are persisted by a SaveChangesAsync near the end of each write method.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Business
{

    /// <summary>
    /// Holds no state beyond its injected dependencies, and each method reads configuration and the
    /// current date at call time, so prices and date checks depend on when a call runs.
    /// </summary>
    public class BillingPlanService
    {
        private readonly AppDbContext dbContext;
        private readonly BusinessService business;
        private readonly ITimeService timeService;
        private readonly Repositories.BillingPlanRepository billingPlanRepository;
        private readonly PaymentService paymentService;
        private readonly SubscriptionService subscriptionService;
        private readonly IAuthorizationService authService;
        private readonly InvoiceService invoiceService;
        private readonly GatewayInvoiceService gatewayInvoiceService;
        private readonly ModelConverter mc;
        private readonly BillingService billingService;
        private readonly ExceptionBuilder exception;
        /// <summary>
        /// Supplies Enabled, MinInvoiceValue and BillingPlanDueDays, which gate payments, decide
        /// whether a hire is charged and set due dates.
        /// </summary>
        private readonly IOptions<PaymentGatewayConfig> paymentGatewayConfig;
        private readonly InvoiceRepository invoiceRepository;
        private readonly GatewayCustomerService gatewayCustomerService;
        private readonly GatewayInvoiceRepository gatewayInvoiceRepository;
        /// <summary>
        /// Used here only to convert the current time into the default time zone when a due date is
        /// computed.
        /// </summary>
        private readonly IOptions<GeneralConfig> generalConfig;
        /// <summary>
        /// Its EnableBillingPlanHiring flag must be on for any subscriber to price, hire or switch
        /// plans.
        /// </summary>
        private readonly IOptions<BillingConfig> billingConfig;
        private readonly SubscriptionRepository subscriptionRepository;

        public BillingPlanService(AppDbContext dbContext, BusinessService business, ITimeService timeService,
            Repositories.BillingPlanRepository billingPlanRepository, PaymentService paymentService, SubscriptionService subscriptionService,
            IAuthorizationService authService, InvoiceService invoiceService, GatewayInvoiceService gatewayInvoiceService,
            ModelConverter mc, BillingService billingService, ExceptionBuilder exception, IOptions<PaymentGatewayConfig> paymentGatewayConfig,
            InvoiceRepository invoiceRepository, GatewayCustomerService gatewayCustomerService,
            GatewayInvoiceRepository gatewayInvoiceRepository, IOptions<GeneralConfig> generalConfig,
            IOptions<BillingConfig> billingConfig, SubscriptionRepository subscriptionRepository)
        {
            this.dbContext = dbContext;
            this.business = business;
            this.timeService = timeService;
            this.billingPlanRepository = billingPlanRepository;
            this.paymentService = paymentService;
            this.subscriptionService = subscriptionService;
            this.authService = authService;
            this.invoiceService = invoiceService;
            this.gatewayInvoiceService = gatewayInvoiceService;
            this.mc = mc;
            this.billingService = billingService;
            this.exception = exception;
            this.paymentGatewayConfig = paymentGatewayConfig;
            this.invoiceRepository = invoiceRepository;
            this.gatewayCustomerService = gatewayCustomerService;
            this.gatewayInvoiceRepository = gatewayInvoiceRepository;
            this.generalConfig = generalConfig;
            this.billingConfig = billingConfig;
            this.subscriptionRepository = subscriptionRepository;
        }

        /// <summary>
        /// Gives the plan a new Guid and creation date, then uses updatePlanDataAsync just as
        /// UpdateAsync does, so both paths write the same fields. The returned model is built from
        /// the request's price table and e-mail list rather than reread from storage.
        /// </summary>
        public async Task<BillingPlanModel> CreateAsync(BillingPlanData request)
        {
            validatePlan(request);

            var plan = new BillingPlan
            {
                Id = Guid.NewGuid(),
                CreationDate = DateTimeOffset.Now
            };
            await updatePlanDataAsync(plan, request);
            
            await dbContext.AddAsync(plan);
            business.AddEvent(EventTypes.BillingPlanCreated, plan);

            // Nothing reaches the database before this save, so a validation failure leaves no
            // plan row.
            await dbContext.SaveChangesAsync();
            return mc.ToModel(plan, request.PriceTable, request.NotifiedEmails);
        }

        public async Task<BillingPlan> UpdateAsync(Guid id, BillingPlanData request)
        {
            validatePlan(request);

            var plan = await billingPlanRepository.SelectByIdAsync(id, false);
            // A plan can never switch between prepaid and postpaid through an update; the request
            // must repeat the stored value, otherwise the call fails before anything changes.
            if (plan.IsPrepaid != request.IsPrepaid)
            {
                throw exception.Api(ErrorCodes.CannotChangePlanPrepaidStatus);
            }
            
            // Only one plan may be the default: when this plan becomes default, the previous
            // default loses the flag in the same save. A false IsDefaultPlan in the request leaves
            // the stored flag untouched, since updatePlanDataAsync does not write it.
            if (request.IsDefaultPlan)
            {
                var currentDefaultPlan = await billingPlanRepository.GetDefaultPlanAsync();
                if (currentDefaultPlan != null && currentDefaultPlan.Id != plan.Id)
                {
                    currentDefaultPlan.IsDefaultPlan = false;
                }
                plan.IsDefaultPlan = true;
            }
            
            await updatePlanDataAsync(plan, request);
            business.AddEvent(EventTypes.BillingPlanUpdated, plan);
            
            await dbContext.SaveChangesAsync();
            // Returns the tracked entity, not a model as CreateAsync does.
            return plan;
        }

        public async Task DeleteAsync(Guid id)
        {
            var billingPlan = await billingPlanRepository.SelectByIdAsync(id, false);
            // The default plan cannot be deleted, because subscriptions with a null BillingPlanId
            // stand for it.
            if (billingPlan.IsDefaultPlan)
            {
                // Nao eh possivel excluir o plano padrao
                throw exception.Api(ErrorCodes.DeletingDefaultPlan);
            }

            // The SQL statement runs immediately, while the deletion flag is written only by
            // SaveChangesAsync; the transaction makes both commit or roll back together.
            using (var transaction = await dbContext.Database.BeginTransactionAsync())
            {
                // Delete
                billingPlan.IsDeleted = true;
                // Deletion is soft: the row stays and only IsDeleted and UpdateDate change.
                billingPlan.UpdateDate = DateTimeOffset.Now;

                business.AddEvent(EventTypes.BillingPlanDeleted, billingPlan);

                // Nao pagos com estes planos, manteremos os valores (flag), porem 
                // ao tentar pagar, tera o calculo pelo plano padrao uma vez que no metodo
                // getBillingPlanPrice, eh checado se esta deletado ou nao
                await dbContext.Database.ExecuteSqlInterpolatedAsync(
                    $"UPDATE Subscriptions SET BillingPlanId = NULL WHERE BillingPlanId = {billingPlan.Id}");                

                await dbContext.SaveChangesAsync();

                // If the block is left without this commit, the transaction is disposed
                // uncommitted and both changes are rolled back.
                await transaction.CommitAsync();
            }
        }

        /// <summary>
        /// Prices a prospective plan for the caller's subscription, using this month's invoice if
        /// there is one, so credits and any amount already paid for a plan this month reduce the
        /// total; it reads only and saves nothing.
        /// </summary>
        public async Task<BillingPlanPriceModel> GetBillingPlanPriceAsync(Guid id, Guid? subscriptionId, ClaimsPrincipal user)
        {
            var sub = await validatePaymentAsync(subscriptionId, user);

            // Retorna valor conforme calculo abaixo
            var now = timeService.GetDateNow();
            // Can be null when the subscription has no invoice for the current month;
            // calculateBillingPlanPrice then uses only the subscription's credits.
            var invoice = await invoiceRepository.SelectByDateAndSubscriptionAsync(now.Year, now.Month, sub.Id);
            var model = await calculateBillingPlanPriceAsync(id, sub, invoice);

            return model;
        }

        /// <summary>
        /// Busca GatewayInvoice que esta pendente no pagamento, por parte do cliente
        /// e valida se o cliente eh o proprietario da cobranca
        /// </summary>        
        public async Task<GatewayInvoice> GetPendingPaymentGatewayInvoiceAsync(Guid gatewayInvoiceId, ClaimsPrincipal user)
        {
            var gatewayInvoice = await gatewayInvoiceRepository.SelectByIdAsync(gatewayInvoiceId);
            var sub = gatewayInvoice.Invoice.Subscription;
            // A gateway invoice counts as pending only if it was issued for a plan and that plan
            // is still the subscription's pending one; once the change completes or is cancelled,
            // PendingBillingPlanId no longer matches and the call fails.
            if (gatewayInvoice.BillingPlanId == null || sub.PendingBillingPlanId != gatewayInvoice.BillingPlanId)
            {
                // Invalida pois apenas eh feito pagamento se assinatura estiver pendente (confirmacao de troca de plado por parte do sacado)
                throw exception.Api(ErrorCodes.SubscriptionHasNoBillingPlanPendingPayment);
            }                         

            // The permission is checked on the subscription reached through the invoice, so the
            // caller needs UserSubscribe on that subscription.
            await authService.RequirePermissionAsync(user, sub, Permissions.UserSubscribe);
            
            return gatewayInvoice;
        }

        public async Task<BillingPlanPriceModel> GetPendingPaymentAsync(Guid gatewayInvoiceId, ClaimsPrincipal user)
        {
            var gatewayInvoice = await GetPendingPaymentGatewayInvoiceAsync(gatewayInvoiceId, user);
            // Se a cobranca nao estiver marcada como paga, usuario pode tentar efetuar o pagamento novament
            // Pode ser que o pagamento tenha sido confirmado porem, ainda nao foi concluido*
            // *so eh concluido apos a troca de plano (job), sendo assim, o botao pague agora estara disponivel
            var plan = await billingPlanRepository.SelectByIdAsync(gatewayInvoice.BillingPlanId.Value);
            // Rebuilds the price from the amounts stored on the gateway invoice instead of
            // recalculating, so the figure shown matches what PayForPendingGatewayInvoiceAsync
            // passes to the charge even if credits or the date have changed since.
            return getBillingPlanPriceFromGatewayInvoice(gatewayInvoice, plan);
        }

        public async Task PayForPendingGatewayInvoiceAsync(Guid gatewayInvoiceId, CreditcardPayInvoiceRequest request, ClaimsPrincipal user)
        {
            var gatewayInvoice = await GetPendingPaymentGatewayInvoiceAsync(gatewayInvoiceId, user);

            // Valida se a cobranca eh a ultima pendente [apenas ultima pode ser paga]
            var lastPendingBillingPlanGatewayInvoice = await invoiceService.GetPendingBillingPlanGatewayInvoiceAsync(gatewayInvoice.Invoice.Subscription);
            // Only the latest pending plan gateway invoice is payable; an older one for the same
            // plan is refused even though it passed the check above.
            if (lastPendingBillingPlanGatewayInvoice == null || lastPendingBillingPlanGatewayInvoice.Id != gatewayInvoice.Id)
            {
                throw exception.Api(ErrorCodes.SubscriptionHasNoBillingPlanPendingPayment);
            }

            // Recalcula preco com base no desconto salvo no gateway invoice
            var plan = await billingPlanRepository.SelectByIdAsync(gatewayInvoice.BillingPlanId.Value);
            var model = getBillingPlanPriceFromGatewayInvoice(gatewayInvoice, plan); 
            
            await paymentService.PayInvoiceWithCreditcardAsync(gatewayInvoice.Invoice, gatewayInvoice, request, model);
        }

        private DateTime getDueDate()
        {
            // Takes today's date in the default time zone, drops the time and adds
            // BillingPlanDueDays; with 5 due days, any moment of the 10th in that zone yields the
            // 15th at midnight.
            var dueDays = paymentGatewayConfig.Value.BillingPlanDueDays;
            return timeService.GetDateNow().ToDefaultTimeZone(generalConfig).Date.AddDays(dueDays);
        }

        /// <summary>
        /// Verifica se esta fatura possui alguma pendencia em aberto,
        /// sejam elas o cancelamento no plano atual, ou mudança de plano
        /// </summary>
        private bool hasPendingPayment(Invoice invoice, BillingPlan currentPlan)
        {
            // With no invoice for the month there is nothing outstanding.
            if (invoice == null)
            {
                return false;
            }
            
            var gatewayPendingInvoice = invoiceRepository.GetPendingGatewayInvoice(invoice);
            // A prepaid plan also counts as pending when its invoice has a positive value and
            // nothing paid; a zero-value invoice or any partial payment does not count here.
            var isPrepaidPlanAndNotPaid = currentPlan.IsPrepaid && invoice.TotalPaid == 0 && invoice.Value > 0;
            return gatewayPendingInvoice != null || isPrepaidPlanAndNotPaid;
        }

        /// <summary>
        /// Starts a plan change for a subscriber: validates it, prices it, marks the plan as
        /// pending and then either charges it or, below the minimum invoice value, confirms it
        /// directly. The response carries Pix and bank slip data for non-card payments, or IsPaid
        /// when no charge was needed.
        /// </summary>
        public async Task<BillingPlanPaymentResponse> HirePlanAsync(Guid id, ClaimsPrincipal user, BillingPlanPaymentRequest request)
        {
            // Valida assinatura se eh de fato a filial dona do plano e se a feature esta habilitada
            var subscription = await validatePaymentAsync(request.OrganizationId, user);
            // A subscription on a custom plan cannot hire a catalogue plan here; it changes plans
            // only through UpdateSubscriptionSettingsAsync.
            if (subscription.HasOwnPlan)
            {
                throw exception.Api(
                    ErrorCodes.UnavailableFeatureForCurrentPlan);
            }

            // Valida se o plano escolhido eh diferente do plano atual da assinatura
            var billingPlan = await billingPlanRepository.SelectByIdAsync(id, false);
            
            var currentPlan = await billingService.GetSubscriptionActiveBillingPlanAsync(subscription);
            // Hiring the plan already in effect is rejected.
            if (billingPlan.Id == currentPlan.Id)
            {
                throw exception.Api(ErrorCodes.CannotChangePlanForCurrentPlan);                
            }
            
            var now = timeService.GetDateNow();
            var invoice = await invoiceRepository.SelectByDateAndSubscriptionAsync(now.Year, now.Month, subscription.Id);
            // A month without an invoice gets one, saved immediately apart from the final save,
            // and has nothing pending to check.
            if (invoice == null)
            {
                invoice = invoiceRepository.Create(now.Year, now.Month, subscription);
                await dbContext.SaveChangesAsync();
            }
            else if (hasPendingPayment(invoice, currentPlan))
            {
                throw exception.Api(ErrorCodes.CannotChangePlanWithPendingPayment);
            }
            
            // The plan is already loaded, so the synchronous calculation is used; see
            // calculateBillingPlanPrice for the proration and the credit discount.
            var planPriceModel = calculateBillingPlanPrice(billingPlan, subscription, invoice);
            // The subscription is marked before any payment; GetPendingPaymentGatewayInvoiceAsync
            // and CancelPendingAsync rely on this field to find and undo the change.
            subscription.PendingBillingPlanId = billingPlan.Id;
            business.AddEvent(EventTypes.RequestBillingPlanPayment, billingPlan, subscription);

            var response = new BillingPlanPaymentResponse();

            // Totals at or above the gateway minimum are charged; smaller totals skip the gateway
            // and are confirmed as paid below.
            if (planPriceModel.Total >= paymentGatewayConfig.Value.MinInvoiceValue)
            {
                var dueDate = getDueDate();
                
                if (request.PaymentMethod == PaymentMethodTypes.Creditcard)
                {
                    await paymentService.PayInvoiceWithCreditcardAsync(invoice, 
                        request.Creditcard, planPriceModel, dueDate);
                }

                else
                {
                    // Non-card methods need BillingPlanDueDays plus three days left in the month.
                    // For example, with 5 due days (8 needed) in a 30-day month, the 22nd passes
                    // with 8 days left, while the 23rd fails with 7.
                    var daysToConfirm = paymentGatewayConfig.Value.BillingPlanDueDays + 3;
                    if (DateTime.DaysInMonth(now.Year, now.Month) - now.Day < daysToConfirm)
                    {
                        throw exception.Api(ErrorCodes.InsufficientDaysToConfirmPayment, new { days = daysToConfirm });
                    }

                    // The Value and Discount of this gateway invoice are what
                    // GetPendingPaymentAsync and PayForPendingGatewayInvoiceAsync later read back.
                    var gatewayInvoice = await gatewayInvoiceService.GetOrCreateAsync(invoice, null, true, planPriceModel, dueDate);

                    // Both download tickets point at the same invoice, one per payment method
                    // offered to the client.
                    var bankSlipTicket = invoiceService.GeneratePaymentMethodDownloadTicket(invoice.Id, PaymentMethodTypes.BankSlip);
                    var pixTicket = invoiceService.GeneratePaymentMethodDownloadTicket(invoice.Id, PaymentMethodTypes.Pix);

                    response.Pix = mc.ToModel(gatewayInvoice, pixTicket);
                    response.Bankslip = new TicketModel
                    {
                        Location = bankSlipTicket
                    };
                    // The client needs this id to call GetPendingPaymentAsync or
                    // PayForPendingGatewayInvoiceAsync later.
                    response.GatewayInvoiceId = gatewayInvoice.Id;
                }
            }

            else
            {
                // Cobranca nao eh valida, mas eh salva na assinatura o plano selecionado...
                // Porem, a taxa ficara 'acumulada' ate o valor minimo de cobranca eh atingido

                if (request.PaymentMethod == PaymentMethodTypes.Creditcard && request.Creditcard.NewCreditcard != null)
                {
                    // Adicionar cartao de credito se necessario
                    await gatewayCustomerService.CreateCreditcardAsync(subscription, request.Creditcard.NewCreditcard, true);
                }

                // Confirma como se estivesse paga
                await gatewayInvoiceService.ConfirmBillingPlanPaymentAsync(invoice, subscription, billingPlan,
                    planPriceModel.Total, planPriceModel.Discount, 0);
                
                // The change is reported as paid even though no charge was made.
                response.IsPaid = true;
                // The default plan is stored as a null BillingPlanId, matching
                // setSubscriptionBillingPlan.
                if (billingPlan.IsDefaultPlan)
                {
                    subscription.BillingPlanId = null;
                }

                // For a prepaid plan the invoice value is left as it is here.
                if (!billingPlan.IsPrepaid)
                {
                    // No caso de plano POSTPAID o valor total da cobranca eh salvo na fatura poder ser cobrado posteriormente
                    // uma vez que o valor minimo atingir
                    invoice.Value = await invoiceService.CalculateInvoiceTotalsSumAsync(invoice, billingPlan);
                }
            }

            // One save persists the pending plan id and the invoice and subscription changes made
            // above.
            await dbContext.SaveChangesAsync();
            return response;
        }
        
        /// <summary>
        /// Never stores the default plan on a subscription; a null BillingPlanId stands for it.
        /// Clearing PendingBillingPlanId ends any change in progress, so a gateway invoice issued
        /// for it no longer passes GetPendingPaymentGatewayInvoiceAsync.
        /// </summary>
        private void setSubscriptionBillingPlan(Subscription subscription, BillingPlan billingPlan)
        {
            if (billingPlan.IsDefaultPlan)
            {
                subscription.BillingPlanId = null;
            }
            else
            {
                subscription.BillingPlanId = billingPlan.Id;
            }
            
            subscription.PendingBillingPlanId = null;
        }

        public async Task UpdateOrganizationBillingPlanAsync(Guid? organizationId, ClaimsPrincipal user, BillingPlanUpdateRequest request)
        {
            // This direct switch works only while the payment gateway is disabled; with payments
            // on, plans go through HirePlanAsync.
            if (paymentGatewayConfig.Value.Enabled)
            {
                throw exception.Api(ErrorCodes.AdminCannotSetBillingPlanBecausePaymentsEnabled);
            }
            
            if (!billingConfig.Value.EnableBillingPlanHiring)
            {
                throw exception.Api(ErrorCodes.BillingPlanHiringDisabled);
            }
            
            var subscription = await subscriptionService.GetOrInferOrganizationAsync(organizationId);
            await authService.RequirePermissionAsync(user, subscription, Permissions.UserSubscribe);
            
            if (subscription.HasOwnPlan)
            {
                throw exception.Api(ErrorCodes.UnavailableFeatureForCurrentPlan);
            }

            var billingPlan = await billingPlanRepository.SelectByIdAsync(request.BillingPlanId, false);
            // Only postpaid plans can be chosen without payment.
            if (billingPlan.IsPrepaid)
            {
                throw exception.Api(ErrorCodes.PrepaidPlansNotAllowedForChoice);
            }
            
            var currentPlan = await billingService.GetSubscriptionActiveBillingPlanAsync(subscription);
            if (billingPlan.Id == currentPlan.Id)
            {
                throw exception.Api(ErrorCodes.CannotChangePlanForCurrentPlan);
            }            

            business.AddEvent(EventTypes.BillingPlanOrgUpdated, billingPlan, subscription);
            // Takes effect immediately, with no pending step and no invoice recalculation, unlike
            // HirePlanAsync.
            setSubscriptionBillingPlan(subscription, billingPlan);
            
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Validacoes de campos do plano
        /// </summary>
        private void validatePlan(BillingPlanData plan)
        {
            // The price table is checked for every plan; the prepaid rules below add to that
            // check.
            billingService.ValidatePriceTable(nameof(plan.PriceTable), plan.PriceTable);

            if (plan.IsPrepaid)
            {
                // Valida se pagamentos estao habilitados, pois ao criar um plano prepago os mesmos s eram habilitados
                if (!paymentGatewayConfig.Value.Enabled)
                {
                    throw exception.Api(ErrorCodes.CannotEditPrepaidPlansWhenPaymentsAreDisabled);
                }

                // Nao permite marcar plano padrao, e tambem que seja pre pago
                if (plan.IsDefaultPlan)
                {
                    throw exception.Api(ErrorCodes.CannotSetPrepaidPlanAsDefaultPlan);
                }

                // A prepaid plan needs a price because calculateBillingPlanPrice prorates it; a
                // price of zero passes.
                if (plan.Price == null)
                {
                    throw exception.Api(ErrorCodes.PriceNotDefinedForPrepaidPlan);
                }
            }
        }

        private async Task updatePlanDataAsync(BillingPlan plan, BillingPlanData request)
        {
            // Each update call receives the current storage id and returns the id to keep, which
            // then replaces the stored one.
            var notifiedEmailsJsonStorageId = await billingService.UpdateNotifiedEmailsJsonAsync(plan.NotifiedEmailsJsonStorageId, request.NotifiedEmails);
            var priceTableJsonStorageId = await billingService.UpdatePriceTableJsonAsync(plan.BillingPriceTableJsonStorageId, request.PriceTable);

            plan.Name = request.Name;
            plan.Description = request.Description;
            plan.IsAvailable = request.IsAvailable;
            plan.IsPrepaid = request.IsPrepaid;
            plan.NotifiedEmailsJsonStorageId = notifiedEmailsJsonStorageId;
            plan.BillingPriceTableJsonStorageId = priceTableJsonStorageId;
            plan.BlockMode = request.BlockMode;
            plan.BillingLimit = request.BillingLimit;
            plan.UpdateDate = DateTimeOffset.Now;
            // A postpaid plan never keeps a price, so calculateBillingPlanPrice returns only its
            // id and name.
            plan.Price = request.IsPrepaid ? request.Price : null;
            plan.DisplayOrder = request.DisplayOrder;
        }

        /// <summary>
        /// Shared gate for subscriber calls: billing and payments must be enabled, hiring must be
        /// allowed, and the caller needs UserSubscribe on the resolved subscription. A null id is
        /// passed unchanged to GetOrInferOrganizationAsync.
        /// </summary>
        private async Task<Subscription> validatePaymentAsync(Guid? subscriptionId, ClaimsPrincipal user)
        {
            paymentService.EnsureBillingAndPaymentsEnabled();
            if (!billingConfig.Value.EnableBillingPlanHiring)
            {
                throw exception.Api(ErrorCodes.BillingPlanHiringDisabled);
            }
            
            var sub = await subscriptionService.GetOrInferOrganizationAsync(subscriptionId);
            await authService.RequirePermissionAsync(user, sub, Permissions.UserSubscribe);
            return sub;
        }
        
        private async Task<BillingPlanPriceModel> calculateBillingPlanPriceAsync(Guid billingPlanId, 
            Subscription sub, Invoice invoice)
        {
            BillingPlan billingPlan = await billingPlanRepository.SelectByIdAsync(billingPlanId, false);
            return calculateBillingPlanPrice(billingPlan, sub, invoice);
        }
        
        /// <summary>
        /// Prorates the plan price to the days left in the month, truncates it to cents and
        /// subtracts credits to give Total.
        /// </summary>
        private BillingPlanPriceModel calculateBillingPlanPrice(BillingPlan billingPlan, 
            Subscription sub, Invoice invoice)
        {            
            BillingPlanPriceModel planPrice = new BillingPlanPriceModel 
            { 
                Id = billingPlan.Id,
                Name = billingPlan.Name 
            };

            // A plan without a price returns with only Id and Name set.
            if (billingPlan.Price == null)
            {
                return planPrice;
            }

            var now = timeService.GetDateNow();
            var daysInMonth = DateTime.DaysInMonth(now.Year, now.Month);
            // Counts from today through the last day of the month; on the 11th of a 30-day month
            // this gives 20.
            var freeDays = daysInMonth - now.Day + 1; 
            decimal price = billingPlan.Price.Value;
            
            // Periodo gratiurio
            if (price > 0)
            {
                // On that day a price of 90 becomes 90 * 20 / 30 = 60; a zero price is left
                // unchanged.
                price = (price * freeDays) / daysInMonth;
            }

            // Truncates to two decimals rather than rounding: 63.3366 becomes 63.33.
            price = Math.Truncate(new decimal(100) * price) / new decimal(100);
            planPrice.Price = price;
            
            // Creditos de uso sao acumulados conforme valor pago em plano prepago
            // No mes atual (o percentual de creditos)
            decimal credits = sub.BillingCredits;
            
            // Apenas subtraimos os creditos que foram utilizados para pagar o restante do mes
            // ao trocar para plano prepago            
            if (invoice != null) 
            {
                // Adds what was already paid for a plan on this month's invoice, so switching
                // again credits that payment.
                credits += invoice.LastAmountPaidForPlan;
            }
            
            // Discount is capped at the price. With price 60 and credits of 10 plus 25, Discount
            // is 35 and Total is 25; credits of 100 give Discount 60 and Total 0.
            planPrice.Discount = Math.Min(price, credits);
            planPrice.Total = planPrice.Price - planPrice.Discount;

            return planPrice;
        }

        /// <summary>
        /// Reverses the stored split: Value is the amount charged, so Price is Value plus Discount.
        /// A gateway invoice with Value 25 and Discount 35 yields Price 60 and Total 25.
        /// </summary>
        private BillingPlanPriceModel getBillingPlanPriceFromGatewayInvoice(GatewayInvoice gatewayInvoice,
            BillingPlan plan)
        {
            return new BillingPlanPriceModel
            {
                Id = plan.Id,
                Name = plan.Name,
                Discount = gatewayInvoice.Discount,
                Price = gatewayInvoice.Value + gatewayInvoice.Discount,
                Total = gatewayInvoice.Value
            };
        }

        public async Task CancelPendingAsync(Subscription sub)
        {
            // Cancelling when nothing is pending is an error rather than a no-op.
            if (sub.PendingBillingPlanId == null)
            {
                throw exception.Api(ErrorCodes.SubscriptionHasNoBillingPlanPendingPayment);
            }
            
            business.AddEntityEvent(EventTypes.BillingPlanCanceled, EntityTypes.BillingPlan, sub.PendingBillingPlanId.Value,
                new SubscriptionSpecifier(sub.Id));
            
            // Cancela fatura (se ainda nao existir uma de assinatura, apenas exclui o plano pendente)
            var date = timeService.GetDateNow();
            var invoice = await invoiceRepository.SelectByDateAndSubscriptionAsync(date.Year, date.Month, sub.Id);
            if (invoice != null)
            {
                // Only a gateway invoice for the same plan that is still Pending and not past its
                // due date is cancelled; an overdue one is left alone, and if several match, only
                // the first is cancelled.
                var gatewayInvoice = invoice.GatewayInvoices.FirstOrDefault(gi => gi.BillingPlanId == sub.PendingBillingPlanId 
                    && gi.DueDate.Date >= date.Date && gi.Status == GatewayInvoiceStatus.Pending);
                if (gatewayInvoice != null)
                {
                    await gatewayInvoiceService.CancelAsync(gatewayInvoice);
                }
            }
            
            // The pending plan is cleared even when no gateway invoice was found to cancel.
            sub.PendingBillingPlanId = null;
            await dbContext.SaveChangesAsync();
        }
        
        public async Task UpdateSubscriptionSettingsAsync(Guid subId, BillingOrganizationUpdateSettingsRequest newSettings)
        {
            var sub = await subscriptionRepository.SelectByIdAsync(subId, false, false);

            // Valida atualização
            var currentPlan = await billingService.GetSubscriptionActiveBillingPlanAsync(sub);
            
            var now = timeService.GetDateNow();

            var invoice = await invoiceRepository.SelectByDateAndSubscriptionAsync(now.Year, now.Month, sub.Id);
            
            // changeDescription starts with "from " and is used only when planChangeRequested is
            // set; a move from a catalogue plan to a custom plan reads "from Basic (id) to custom
            // plan".
            bool planChangeRequested = false;
            string changeDescription = "from ";
            decimal addedCredits = 0;
            if (!sub.HasOwnPlan)
            {
                if (newSettings.CustomPlan != null)
                {
                    changeDescription += $"{currentPlan.Name} ({currentPlan.Id}) to custom plan";
                    planChangeRequested = true;
                    
                    // Leaving a catalogue plan is refused while its invoice still has a pending
                    // gateway charge or an unpaid prepaid amount.
                    if (hasPendingPayment(invoice, currentPlan))
                    {
                        throw exception.Api(ErrorCodes.CannotChangePlanWithPendingPayment);
                    }
                }

                else 
                if (newSettings.BillingPlanId.HasValue)
                {
                    // Postpaid ou prepaid (valida o caso do plano atual improvável, mas possível)
                    if (currentPlan.Id != newSettings.BillingPlanId.Value)
                    {
                        // The target plan's name is appended after it is loaded, giving text such
                        // as "from Basic (id) to Pro (id)".
                        changeDescription += $"{currentPlan.Name} ({currentPlan.Id}) ";
                        planChangeRequested = true;
                        
                        if (hasPendingPayment(invoice, currentPlan))
                        {
                            throw exception.Api(ErrorCodes.CannotChangePlanWithPendingPayment);
                        }
                    }
                }
            }

            else if (newSettings.CustomPlan == null && newSettings.BillingPlanId.HasValue)
            {
                // Alteração da filial: tinha o plano próprio e agora deseja escolher um novo plano
                planChangeRequested = true; 
                // A custom-plan subscription that picks a catalogue plan skips the pending-payment
                // check and always counts as a change.
                changeDescription += "custom plan ";
            }

            // Applies whenever a custom plan is sent, including edits to an existing custom plan;
            // those edits do not set planChangeRequested, so no change text is recorded for them.
            if (newSettings.CustomPlan != null) 
            {
                sub.BillingBlockMode = newSettings.CustomPlan.BlockMode;
                sub.BillingLimit = newSettings.CustomPlan.BillingLimit;
                // A custom plan lives on the subscription itself, so any catalogue or pending plan
                // is dropped.
                sub.BillingPlanId = null;
                sub.PendingBillingPlanId = null;
                sub.HasOwnPlan = true;
                
                // The price table is validated after the fields above are assigned; a failure
                // throws before the save, so this call stores none of them.
                billingService.ValidatePriceTable(nameof(newSettings.CustomPlan.PriceTable), newSettings.CustomPlan.PriceTable);
                
                sub.BillingPriceTableJsonStorageId = await billingService.UpdatePriceTableJsonAsync(
                    sub.BillingPriceTableJsonStorageId, newSettings.CustomPlan.PriceTable);
                if (invoice != null)
                {
                    // Credits are moved before the invoice total is recomputed from the custom
                    // price table.
                    addedCredits = updateBillingCreditsAfterUpdateToPostpaidPlan(sub, invoice);
                    invoice.Value = invoiceService.CalculateInvoiceTotalsSum(invoice, newSettings.CustomPlan.PriceTable);
                }
            }

            else if (newSettings.BillingPlanId.HasValue && planChangeRequested)
            {
                // Reached only for a real change; choosing the current plan leaves the plan fields
                // alone, while the general settings below still apply.
                sub.HasOwnPlan = false;
                var billingPlan = await billingPlanRepository.SelectByIdAsync(newSettings.BillingPlanId.Value, false);
                // As in UpdateOrganizationBillingPlanAsync, a prepaid plan cannot be assigned
                // directly; the exception stops the call before the save.
                if (billingPlan.IsPrepaid)
                {
                    throw exception.Api(ErrorCodes.PrepaidPlansNotAllowedForChoice);
                }
                
                if (invoice != null)
                {
                    addedCredits = updateBillingCreditsAfterUpdateToPostpaidPlan(sub, invoice);
                    invoice.Value = await invoiceService.CalculateInvoiceTotalsSumAsync(invoice, billingPlan);
                }

                // Sets BillingPlanId, or null for the default plan, and clears any pending plan
                // change.
                setSubscriptionBillingPlan(sub, billingPlan);
                business.AddEvent(EventTypes.BillingPlanOrgUpdated, billingPlan, sub);
                changeDescription += $"to {billingPlan.Name} ({billingPlan.Id})";
            }

            // Only a positive credit transfer is added to the description.
            if (addedCredits > 0)
            {
                changeDescription += $" credits added: {addedCredits}";
            }
            
            // These flags and the notified e-mails are written on every call, whether or not the
            // plan changed.
            sub.IsBillingDisabled = newSettings.IsBillingDisabled;
            sub.IsBlocked = newSettings.IsBlocked;
            sub.BillingNotifiedEmailsJsonStorageId = await billingService.UpdateNotifiedEmailsJsonAsync(sub.BillingNotifiedEmailsJsonStorageId, newSettings.NotifiedEmails);

            // The description is passed only when a plan change was requested; otherwise the event
            // gets null.
            business.AddSubEvent(EventTypes.UpdateBillingOrgSettings, sub, planChangeRequested ? changeDescription : null);

            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Caso tenha alguma mudanca do plano atual para o pos-pago atualiza
        /// creditos acumulados por subscricao (pagamentos antecipados na fatura atual)
        /// para nao serem cobrados os creditos & tambem valor total da fatura
        /// </summary>        
        private decimal updateBillingCreditsAfterUpdateToPostpaidPlan(Subscription sub, Invoice invoice)
        {
            decimal addedCredits = 0;
            // With the gateway disabled nothing is transferred and 0 is returned.
            if (paymentGatewayConfig.Value.Enabled)
            {
                // Moves this month's plan payment into the subscription's credits. With 40 paid
                // and 10 in credits, credits become 50, the invoice amount becomes 0 and 40 is
                // returned; since calculateBillingPlanPrice adds both values, the credit it sees
                // stays 50.
                addedCredits = invoice.LastAmountPaidForPlan;
                sub.BillingCredits += addedCredits;
                invoice.LastAmountPaidForPlan = 0;
            }

            return addedCredits;
        }
    }
}
