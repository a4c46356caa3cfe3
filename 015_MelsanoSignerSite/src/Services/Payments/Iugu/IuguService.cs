/*
 * Wraps the iugu.net services for customers, payment methods, invoices and charges. Each wrapped
 * call waits on the throttle, gets an HttpClient from the factory, makes the request, and on
 * failure logs the exception and throws whatever IuguErrorParser.Parse returns. The two document
 * downloads skip that wrapping. The constructor reads the Iugu settings once and sets the
 * process-wide static IuguClient API key.
 */
using iugu.net;
using iugu.net.Entity;
using iugu.net.Lib;
using iugu.net.Request;
using iugu.net.Response;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services.Payments.Settings;

namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    public class IuguService : IIuguService
    {
        /// <summary>
        /// Sent to Iugu in place of a null or empty card description.
        /// </summary>
        private const string EmptyDescription = "*";
        protected readonly IuguConfig IuguConfig;
        protected readonly ILogger<IuguService> Logger;
        protected readonly IuguErrorParser ErrorParser;
        protected readonly IHttpClientFactory HttpClientFactory;
        private readonly IIuguRequestThrottle throttle;

        public IuguService(ILogger<IuguService> logger, 
            IPaymentGatewaySettingsProvider paymentGatewaySettings, 
            IuguErrorParser errorParser,
            IHttpClientFactory httpClientFactory,
            IIuguRequestThrottle throttle)
        {
            // A snapshot taken at construction, so later settings changes are not seen by this
            // instance.
            IuguConfig = paymentGatewaySettings.Get().Iugu;
            Logger = logger;
            ErrorParser = errorParser;
            HttpClientFactory = httpClientFactory;
            this.throttle = throttle;

            // IuguClient is static and shared by the whole process. It is initialized only when
            // the token differs from the current one, and an empty token leaves any earlier
            // initialization in place.
            if (!string.IsNullOrEmpty(IuguConfig.ApiToken))
            {
                if (IuguClient.Properties?.ApiKey != IuguConfig.ApiToken)
                {
                    IuguClient.Init(new IuguClientProperties
                    {
                        ApiKey = IuguConfig.ApiToken,
                    });
                }
            }
        }

        public async Task<string> CreateCustomerAsync(CustomerRequestMessage customerRequest)
        {
            try
            {
                // Every call takes a client only after the throttle wait, so each Iugu request
                // counts against the per-minute limit.
                var serv = new Customer(await createThrottledClientAsync());

                var customer = await serv.CreateAsync(customerRequest, null);

                return customer.id;
            }
            catch(Exception ex)
            {
                Logger.LogError(ex, "Error creating customer on IUGU");
                // The original exception is logged before being replaced by the parsed one, so its
                // details stay in the log.
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task UpdateCustomerAsync(string customerId, CustomerRequestMessage customerRequest)
        {
            try
            {
                // Only these fields are sent, so custom variables such as the subscription id are
                // not included in an update.
                var customerRequestModel = new CustomerModel
                {
                    name = customerRequest.Name,
                    email = customerRequest.Email,
                    cpf_cnpj = customerRequest.CpfOrCnpj,
                    ZipCode = customerRequest.ZipCode,
                    number = customerRequest.Number,
                    complement = customerRequest.Complement,
                    Street = customerRequest.Street,
                    Neighborhood = customerRequest.Neighborhood,
                };

                var serv = new Customer(await createThrottledClientAsync());
                await serv.PutAsync(customerId, customerRequestModel);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error updating customer {customerId} on IUGU");
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task<CustomerModel> GetCustomerAsync(string id)
        {
            try
            {
                var serv = new Customer(await createThrottledClientAsync());

                var response = await serv.GetAsync(id);

                return response;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error getting customer {id} on IUGU");
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task<PaymentMethodModel> CreatePaymentMethodAsync(string customerId, string cardToken, string? description = null)
        {
            try
            {
                var serv = new PaymentMethod(customerId, await createThrottledClientAsync());

                description = string.IsNullOrEmpty(description) ? EmptyDescription : description;

                var response = await serv.CreateAsync(description, token: cardToken);

                return response;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error creating payment method on IUGU for customer {customerId}");
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task<PaymentMethodModel> GetPaymentMethodAsync(string customerId, string paymentMethodId)
        {
            try
            {
                var serv = new PaymentMethod(customerId, await createThrottledClientAsync());

                var response = await serv.GetAsync(paymentMethodId);

                return response;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error getting payment method {paymentMethodId} of customer {customerId} on IUGU");
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task<PaymentMethodModel> RemovePaymentMethodAsync(string customerId, string paymentMethodId)
        {
            try
            {
                var serv = new PaymentMethod(customerId, await createThrottledClientAsync());

                var response = await serv.DeleteAsync(paymentMethodId);

                return response;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error removing payment method {paymentMethodId} of customer {customerId} on IUGU");
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task<InvoiceModel> CreateInvoiceAsync(string customerId, int invoiceId, DateTime dueDate, List<Item> items, AddressModel addressModel)
        {
            try
            {
                // The payment methods offered on the invoice come from configuration, and
                // invoiceId is used only in the error log.
                var invoiceRequest = new InvoiceRequestMessage(string.Empty, dueDate, items.ToArray())
                {
                    CustomerId = customerId,
                    Payer = new PayerModel()
                    {
                        Address = addressModel
                    },
                    PaymentMethods = IuguConfig.GetPaymentMethods(),
                };

                var serv = new Invoice(await createThrottledClientAsync());

                var response = await serv.CreateAsync(invoiceRequest);

                return response;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error creating invoice on IUGU for customer {customerId} and invoice {invoiceId}");
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task<InvoiceModel> CancelInvoiceAsync(string invoiceId)
        {
            try
            {
                var serv = new Invoice(await createThrottledClientAsync());

                var response = await serv.CancelAsync(invoiceId);

                return response;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error canceling invoice {invoiceId} on IUGU");
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task<InvoiceModel> GetInvoiceAsync(string invoiceId)
        {
            try
            {
                var serv = new Invoice(await createThrottledClientAsync());

                var response = await serv.GetAsync(invoiceId);

                return response;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error getting invoice on IUGU {invoiceId}");
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task<ChargeResponseMessage> ChargeInvoiceAsync(string invoiceKey, string customerKey, string? paymentMethodKey = null, string? token = null)
        {
            try
            {
                // Token and payment method id are both forwarded even when null.
                var request = new ChargeRequestMessage
                {
                    Token = token,
                    CustomerPaymentMethodId = paymentMethodKey,
                    CustomerId = customerKey,
                    InvoiceId = invoiceKey,
                };

                var serv = new Charge(await createThrottledClientAsync());

                var response = await serv.CreateAsync(request);

                return response;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error charging invoice {invoiceKey} for customer {customerKey} using payment method {paymentMethodKey} on IUGU");
                throw ErrorParser.Parse(ex);
            }
        }

        /// <summary>
        /// Fetches the bank slip URL from the invoice through the throttle, without the try/catch
        /// used elsewhere, so failures reach the caller unlogged and unparsed. The status code is
        /// not checked here.
        /// </summary>
        public async Task<HttpResponseMessage> GetBankSlipPdf(InvoiceModel invoice)
        {
            var client = await createThrottledClientAsync();
            var response = await client.GetAsync(invoice.BankSlipPdf);

            return response;
        }

        public async Task<HttpResponseMessage> GetPixQrCode(InvoiceModel invoice)
        {
            var client = await createThrottledClientAsync();
            // Needs invoice.Pix to be present on the created invoice.
            var response = await client.GetAsync(invoice.Pix.QrCode);

            return response;
        }

        /// <summary>
        /// Waits with the default cancellation token, so a throttle delay cannot be cancelled from
        /// these callers.
        /// </summary>
        private async Task<HttpClient> createThrottledClientAsync()
        {
            await throttle.WaitAsync();
            return HttpClientFactory.CreateClient();
        }
    }
}
