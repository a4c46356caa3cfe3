/*
 * Calls the Iugu payment API through the iugu.net library for customers, payment methods, invoices
 * and charges. Each call builds a fresh library object over an HttpClient from IHttpClientFactory
 * and runs one operation. On failure it logs the original exception and throws the exception that
 * IuguErrorParser builds from it. The constructor sets the API key on iugu.net's static
 * IuguClient, which is shared state for the whole process. The two download helpers fetch URLs
 * held on an invoice, without that error handling.
 */
namespace Melsano.Signer.Site.Services.Payments.Iugu
{
    using iugu.net.Entity;
    using iugu.net.Request;
    using iugu.net.Response;
    using Melsano.Signer.Site.Configuration;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Options;
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class IuguService : IIuguService
    {
        // Ensure that an Empty Description do not generate a exception, that will be treated as Unknown Error Instead
        private const string EmptyDescription = "*";
        protected readonly IuguConfig IuguConfig;
        protected readonly ILogger<IuguService> Logger;
        protected readonly IuguErrorParser ErrorParser;
        protected readonly IHttpClientFactory HttpClientFactory;

        public IuguService(ILogger<IuguService> logger,
            IOptions<IuguConfig> iuguOptions,
            IuguErrorParser errorParser,
            IHttpClientFactory httpClientFactory)
        {
            // The config is read once here. The static client below is initialized only when this
            // config has a token and no ApiKey is set yet, so the first service created with a
            // token fixes the key for every later instance.
            this.IuguConfig = iuguOptions.Value;
            this.Logger = logger;
            this.ErrorParser = errorParser;
            this.HttpClientFactory = httpClientFactory;

            // Check if there is an ApiToken in the IUGU configuration.
            if (!string.IsNullOrEmpty(IuguConfig.ApiToken))
            {
                // Check if there is already an IUGU Client Started with an APIKEY
                if (string.IsNullOrEmpty(iugu.net.IuguClient.Properties?.ApiKey))
                {
                    // Init the client with the Production/Sandbox API Key
                    iugu.net.IuguClient.Init(new iugu.net.IuguClientProperties { ApiKey = IuguConfig.ApiToken });
                }
            }
        }

        public async Task<string?> CreateCustomerAsync(CustomerRequestMessage customerRequest)
        {
            try
            {
                // A new library object and HttpClient are made for every call; nothing is cached
                // between calls.
                var customerLib = new iugu.net.Lib.Customer(HttpClientFactory.CreateClient());
                var response = await customerLib.CreateAsync(customerRequest);

                // Only the id of the created customer is returned, not the full response.
                return response.id;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error creating customer on IUGU");
                // Callers never see the raw exception, only what ErrorParser.Parse returns for it.
                throw ErrorParser.Parse(ex);
            }
        }

        public async Task UpdateCustomerAsync(string customerId, CustomerRequestMessage customerRequest)
        {
            try
            {
                // Only these eight request fields are copied into the model sent with the PUT.
                var customer = new CustomerModel
                {
                    name = customerRequest.Name,
                    email = customerRequest.Email,
                    cpf_cnpj = customerRequest.CpfOrCnpj,
                    ZipCode = customerRequest.ZipCode,
                    number = customerRequest.Number,
                    complement = customerRequest.Complement,
                    Street = customerRequest.Street,
                    Neighborhood = customerRequest.Neighborhood
                };

                var iuguCustomer = new iugu.net.Lib.Customer(HttpClientFactory.CreateClient());
                await iuguCustomer.PutAsync(customerId, customer);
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
                var customerLib = new iugu.net.Lib.Customer(HttpClientFactory.CreateClient());
                return await customerLib.GetAsync(id);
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
                var iuguPaymentMethod = new iugu.net.Lib.PaymentMethod(customerId, HttpClientFactory.CreateClient());

                // A null or empty description becomes "*" before the call.
                if (string.IsNullOrEmpty(description))
                {
                    description = EmptyDescription;
                }

                return await iuguPaymentMethod.CreateAsync(
                    description: description,
                    creditCard: null, // Do not inform card details to handle with the token
                    set_as_default: null, // Do not set default to handle with the client
                    token: cardToken,
                    customerPaymentMethodId: "");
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
                var iuguPaymentMethod = new iugu.net.Lib.PaymentMethod(customerId, HttpClientFactory.CreateClient());
                return await iuguPaymentMethod.GetAsync(paymentMethodId);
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
                var iuguPaymentMethod = new iugu.net.Lib.PaymentMethod(customerId, HttpClientFactory.CreateClient());
                return await iuguPaymentMethod.DeleteAsync(paymentMethodId);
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
                // The invoiceId argument goes only into the error log; the request holds the
                // customer, the payer address, the items and the payment methods from config.
                var request = new InvoiceRequestMessage(string.Empty, dueDate, items.ToArray())
                {
                    CustomerId = customerId,
                    Payer = new PayerModel { Address = addressModel },
                    PaymentMethods = IuguConfig.GetPaymentMethods()
                };
                

                var lib = new iugu.net.Lib.Invoice(HttpClientFactory.CreateClient());
                return await lib.CreateAsync(request);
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
                var lib = new iugu.net.Lib.Invoice(HttpClientFactory.CreateClient());
                return await lib.CancelAsync(invoiceId);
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
                var lib = new iugu.net.Lib.Invoice(HttpClientFactory.CreateClient());
                return await lib.GetAsync(invoiceId);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error getting invoice on IUGU {invoiceId}");
                throw ErrorParser.Parse(ex);
            }
        }
        public async Task<ChargeResponseMessage> ChargeInvoiceAsync(
            string invoiceKey,
            string customerKey,
            string? paymentMethodKey = null,
            string? token = null)
        {
            try
            {
                // Token and payment method key are both optional and passed as given, so the
                // charge may carry either, both or neither.
                var request = new ChargeRequestMessage
                {
                    Token = token,
                    CustomerPaymentMethodId = paymentMethodKey,
                    CustomerId = customerKey,
                    InvoiceId = invoiceKey,
                };

                var lib = new iugu.net.Lib.Charge(HttpClientFactory.CreateClient());
                return await lib.CreateAsync(request);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"Error charging invoice {invoiceKey} for customer {customerKey} using payment method {paymentMethodKey} on IUGU");
                throw ErrorParser.Parse(ex);
            }
        }

        /// <summary>
        /// Returns the HttpClient task directly. A non-success status comes back as a response, not
        /// an exception, and errors here skip the logger and ErrorParser.
        /// </summary>
        public Task<HttpResponseMessage> GetBankSlipPdf(InvoiceModel invoice)
        {
            var httpClient = HttpClientFactory.CreateClient();
            return httpClient.GetAsync(invoice.BankSlipPdf);
        }

        public Task<HttpResponseMessage> GetPixQrCode(InvoiceModel invoice)
        {
            var httpClient = HttpClientFactory.CreateClient();
            // invoice.Pix is dereferenced directly, so an invoice without Pix data throws
            // NullReferenceException here.
            return httpClient.GetAsync(invoice.Pix.QrCode);
        }
    }
}
