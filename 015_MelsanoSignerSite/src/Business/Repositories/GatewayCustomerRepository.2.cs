/*
 * Reads and stages GatewayCustomer rows, each tied to one subscription and one payment gateway,
 * through the shared AppDbContext. Every read goes through addIncludes, so the Subscription is
 * loaded. Lookups by subscription and gateway build on a private query that turns a nullable
 * gateway into its stored code, falling back to the configured default gateway. The id lookup
 * throws an API error when nothing matches, while the subscription and gateway lookups return
 * null. CreateAsync only adds the customer to the context, so the caller must save changes
 * afterwards.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Linq.Expressions;

namespace Melsano.Signer.Site.Business.Repositories
{
    public class GatewayCustomerRepository
    {
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        private readonly IOptions<PaymentGatewayConfig> paymentGatewayConfig;

        public GatewayCustomerRepository(AppDbContext dbContext, ExceptionBuilder exception, IOptions<PaymentGatewayConfig> paymentGatewayConfig)
        {
            this.dbContext = dbContext;
            this.exception = exception;
            this.paymentGatewayConfig = paymentGatewayConfig;
        }

        /// <summary>
        /// Single place for eager loading, so every read returns customers with their Subscription
        /// filled in.
        /// </summary>
        private IQueryable<GatewayCustomer> addIncludes(IQueryable<GatewayCustomer> query)
        {
            return query
                .Include(d => d.Subscription);
        }

        /// <summary>
        /// Builds but does not run a query for customers of one subscription on one gateway.
        /// Callers add their own includes and take the first match. A null paymentGateway means the
        /// configured default gateway.
        /// </summary>
        private IQueryable<GatewayCustomer> selectBySubscriptionAndGatewayAsync(Guid subscriptionId, PaymentGatewayTypes? paymentGateway = null)
        {
            string paymentGatewayCode = getPaymentGatewayCode(paymentGateway);
            IQueryable<GatewayCustomer> query = dbContext.GatewayCustomers.Where(d =>
                d.SubscriptionId == subscriptionId &&
                d.PaymentGatewayCode == paymentGatewayCode);
            return addIncludes(query);
        }

        private string getPaymentGatewayCode(PaymentGatewayTypes? paymentGateway = null)
        {
            // Set default gateway if null
            var gateway = paymentGateway ?? paymentGatewayConfig.Value.Gateway;
            // The returned code string is what PaymentGatewayCode is compared against in the query
            // above.
            return EnumEncoding.GetCode(gateway);
        }

        public async Task<GatewayCustomer> SelectByIdAsync(Guid id)
        {
            IQueryable<GatewayCustomer> query = dbContext.GatewayCustomers.Where(d => d.Id == id);
            // Throws CUSTOMER_NOT_FOUND_FOR_ID with the id as detail instead of returning null.
            return await addIncludes(query).FirstOrDefaultAsync() ??
                throw exception.Api(ErrorCodes.CUSTOMER_NOT_FOUND_FOR_ID, new { id });
        }

        public async Task<List<GatewayCustomer>> SelectBySubscriptionIdAsync(Guid subscriptionId)
        {
            IQueryable<GatewayCustomer> query = dbContext.GatewayCustomers.Where(d => d.SubscriptionId == subscriptionId);
            return await addIncludes(query).ToListAsync();
        }

        /// <summary>
        /// Always uses the configured default gateway, because no gateway argument is passed on,
        /// and returns null when there is no match.
        /// </summary>
        public async Task<GatewayCustomer?> SelectBySubscriptionAndGatewayAsync(Guid subscriptionId)
        {
            return await selectBySubscriptionAndGatewayAsync(subscriptionId).FirstOrDefaultAsync();
        }

        public async Task<GatewayCustomer?> SelectBySubscriptionAndGatewayWithCreditcardsAsync(Guid subscriptionId, PaymentGatewayTypes? paymentGateway = null)
        {
            return await selectBySubscriptionAndGatewayAsync(subscriptionId, paymentGateway)
                .Include(c  => c.Creditcards)
                .FirstOrDefaultAsync();
        }

        public async Task<GatewayCustomer?> SelectBySubscriptionAndGatewayWithSelectedCreditcardAsync(Guid subscriptionId, PaymentGatewayTypes? paymentGateway = null)
        {
            return await selectBySubscriptionAndGatewayAsync(subscriptionId, paymentGateway)
                .Include(c  => c.SelectedCreditcard)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// The new customer is only tracked by the context and nothing is written until the caller
        /// runs SaveChangesAsync. A null gatewayCustomerKey is stored as null.
        /// </summary>
        public async Task<GatewayCustomer> CreateAsync(PaymentGatewayTypes paymentGateway, Guid subscriptionId, string? gatewayCustomerKey = null)
        {
            GatewayCustomer customer = new()
            {
                Id = Guid.NewGuid(),                
                GatewayCustomerKey = gatewayCustomerKey,
                PaymentGateway = paymentGateway,
                SubscriptionId = subscriptionId,
            };

            await dbContext.GatewayCustomers.AddAsync(customer);
            return customer;
        }
    }
}
