/*
 * Calls NFE.io to issue, cancel, fetch and download service invoices for the configured company.
 * Every operation builds a fresh service-invoice client from an HttpClient made by the HTTP client
 * factory and from the company id in the NFE.io config. Issuing converts the billing information
 * into a borrower and takes the service codes and description from the receipt config. Each
 * operation logs an NFEioClientException with the relevant id and rethrows it; other exceptions
 * pass through without being logged here.
 */
using Melsano.NFEio.Client;
using Melsano.NFEio.Client.Models.Response;
using Melsano.Spa.Engine.Configuration;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Api.Billing;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.NFSe.NFEio
{
    public class NFEioService : INFEioService
    {
        /// <summary>
        /// Unwrapped once in the constructor, unlike the other options fields, which are read
        /// through Value at each use.
        /// </summary>
        private readonly NFEioConfig nfeioConfig;
        private readonly IOptions<InvoiceReceiptConfig> receiptConfig;
        private readonly IHttpClientFactory clientFactory;
        private readonly ILogger<NFEioService> logger;
        private readonly NFEioConverter nfeioConverter;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly NFEioClientFactory nfeioClientFactory;

        public NFEioService(IOptions<NFEioConfig> nfeioConfig,
            IOptions<InvoiceReceiptConfig> receiptConfig,
            IHttpClientFactory clientFactory,
            ILogger<NFEioService> logger,
            NFEioConverter nfeioConverter,
            IOptions<GeneralConfig> generalConfig,
            NFEioClientFactory nfeioClientFactory)
        {
            this.receiptConfig = receiptConfig;
            this.clientFactory = clientFactory;
            this.logger = logger;
            this.nfeioConverter = nfeioConverter;
            this.generalConfig = generalConfig;
            this.nfeioClientFactory = nfeioClientFactory;
            this.nfeioConfig = nfeioConfig.Value;
        }

        private NFEioServiceInvoices nfeioServiceInvoicesClient()
        {
            // Creates a new client for each call. The HttpClient comes from IHttpClientFactory,
            // which manages and reuses the underlying handlers across the clients it hands out.
            return nfeioClientFactory.CreateServiceInvoicesClient(clientFactory.CreateClient(), nfeioConfig.CompanyId);
        }

        public async Task<ServiceInvoiceResponse> IssueServiceInvoiceAsync(Invoice invoice, BillingInformationModel billingInformation)
        {
            var serviceDescription = receiptConfig.Value.ReceiptDescription;
            // A null or empty receipt description falls back to the site name.
            if (string.IsNullOrEmpty(serviceDescription))
            {
                serviceDescription = generalConfig.Value.SiteName;
            }

            var ServiceInvoice = new global::Melsano.NFEio.Client.Models.Request.ServiceInvoiceRequest()
            {
                Borrower = nfeioConverter.Parse(billingInformation), // The company or person responsible for paying this service invoice
                CityServiceCode = receiptConfig.Value.CityServiceCode, // The city code of the service proposed by the Service Municipal List
                CnaeCode = receiptConfig.Value.CnaeCode, // The CNAE code of the service
                Description = serviceDescription, // The description of the service
                ServicesAmount = Convert.ToDouble(invoice.Value), // The value of the service delivered
            };

            // The request is built before the try block, so exceptions from the conversion or
            // config reads are not logged here. Only NFE.io client errors from the call itself are
            // logged.
            try
            {
                return await nfeioServiceInvoicesClient().CreateAsync(ServiceInvoice);
            }
            catch (NFEioClientException ex)
            {
                logger.LogError(ex, "Fail issuing service invoice for invoice {InvoiceId} on NFE.io", invoice.Id);
                // A bare throw rethrows the same exception with its original stack trace.
                throw;
            }
        }

        public async Task CancelServiceInvoiceAsync(string serviceInvoiceId)
        {
            try
            {
                // Cancelling returns no result; success means only that no exception was thrown.
                await nfeioServiceInvoicesClient().CancelAsync(serviceInvoiceId);
            }
            catch (NFEioClientException ex)
            {
                logger.LogError(ex, "Fail cancelling service invoice {ServiceInvoiceId} on NFE.io", serviceInvoiceId);
                throw;
            }
        }

        public async Task<ServiceInvoiceResponse> GetServiceInvoiceAsync(string serviceInvoiceId)
        {
            try
            {
                return await nfeioServiceInvoicesClient().GetAsync(serviceInvoiceId);
            }
            catch (NFEioClientException ex)
            {
                logger.LogError(ex, "Fail getting service invoice {ServiceInvoiceId} on NFE.io", serviceInvoiceId);
                throw;
            }
        }

        public async Task<System.IO.Stream> GetServiceInvoicePdfAsync(string serviceInvoiceId)
        {
            try
            {
                // The PDF stream is passed back as received, and this method does not dispose it,
                // so closing it is left to the caller.
                return await nfeioServiceInvoicesClient().GetPdfAsync(serviceInvoiceId);
            }
            catch (NFEioClientException ex)
            {
                logger.LogError(ex, "Fail downloading service invoice {ServiceInvoiceId} PDF on NFE.io", serviceInvoiceId);
                throw;
            }
        }

        public async Task<System.IO.Stream> GetServiceInvoiceXmlAsync(string serviceInvoiceId)
        {
            try
            {
                // Works the same way as the PDF download, but for the XML document.
                return await nfeioServiceInvoicesClient().GetXmlAsync(serviceInvoiceId);
            }
            catch (NFEioClientException ex)
            {
                logger.LogError(ex, "Fail downloading service invoice {ServiceInvoiceId} XML on NFE.io", serviceInvoiceId);
                throw;
            }
        }
    }
}
