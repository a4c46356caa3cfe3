/*
 * Wraps the NFE.io service invoice client for the site: it issues an invoice from a billing
 * record, cancels one, and reads its data, PDF or XML by the NFE.io invoice id. Each call builds a
 * fresh client from an HttpClient and the configured company id, and the converter turns the
 * billing information into the borrower. Client errors are logged with the relevant id and
 * rethrown unchanged, so callers still see the original exception; other exceptions pass through
 * without being logged here.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Melsano.NFEio.Client;
using Melsano.NFEio.Client.Models.Request;
using Melsano.NFEio.Client.Models.Response;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Services.NFSe.NFEio;

public class NFEioService : INFEioService {
    private IOptions<InvoiceReceiptConfig> receiptConfig;

    private IHttpClientFactory clientFactory;

    private ILogger<NFEioService> logger;

    private NFEioConverter nfeioConverter;

    private IOptions<GeneralConfig> generalConfig;

    private NFEioClientFactory nfeioClientFactory;

    /// <summary>
    /// Read once, at construction, unlike the receipt and general settings, which are read through
    /// IOptions on each call.
    /// </summary>
    private readonly NFEioConfig nfeioConfig;

    public NFEioService(IOptions<NFEioConfig> nfeioConfig, IOptions<InvoiceReceiptConfig> receiptConfig, IHttpClientFactory clientFactory, ILogger<NFEioService> logger, NFEioConverter nfeioConverter,
            IOptions<GeneralConfig> generalConfig, NFEioClientFactory nfeioClientFactory) {
        this.receiptConfig = receiptConfig;
        this.clientFactory = clientFactory;
        this.logger = logger;
        this.nfeioConverter = nfeioConverter;
        this.generalConfig = generalConfig;
        this.nfeioClientFactory = nfeioClientFactory;
        this.nfeioConfig = nfeioConfig.Value;
    }

    private NFEioServiceInvoices nfeioServiceInvoicesClient() {
        // No client is cached: each operation gets a new HttpClient from the factory, bound to the
        // configured company id.
        return nfeioClientFactory.CreateServiceInvoicesClient(clientFactory.CreateClient(), nfeioConfig.CompanyId);
    }

    public async Task<ServiceInvoiceResponse> IssueServiceInvoiceAsync(Invoice invoice, BillingInformationModel billingInformation) {
        // When the receipt description is null or empty, the site name is used as the invoice
        // description.
        var description = receiptConfig.Value.ReceiptDescription;
        if (string.IsNullOrEmpty(description)) {
            description = generalConfig.Value.SiteName;
        }
        var request = new ServiceInvoiceRequest {
            Borrower = nfeioConverter.Parse(billingInformation),
            CityServiceCode = receiptConfig.Value.CityServiceCode,
            CnaeCode = receiptConfig.Value.CnaeCode,
            Description = description,
            ServicesAmount = Convert.ToDouble(invoice.Value)
        };
        try {
            return await nfeioServiceInvoicesClient().CreateAsync(request);
        }
        catch (NFEioClientException ex) {
            logger.LogError(ex, "Fail issuing service invoice for invoice {InvoiceId} on NFE.io", invoice.Id);
            throw;
        }
    }

    public async Task CancelServiceInvoiceAsync(string serviceInvoiceId) {
        try {
            await nfeioServiceInvoicesClient().CancelAsync(serviceInvoiceId);
        }
        catch (NFEioClientException ex) {
            logger.LogError(ex, "Fail cancelling service invoice {ServiceInvoiceId} on NFE.io", serviceInvoiceId);
            throw;
        }
    }

    public async Task<ServiceInvoiceResponse> GetServiceInvoiceAsync(string serviceInvoiceId) {
        try {
            return await nfeioServiceInvoicesClient().GetAsync(serviceInvoiceId);
        }
        catch (NFEioClientException ex) {
            logger.LogError(ex, "Fail getting service invoice {ServiceInvoiceId} on NFE.io", serviceInvoiceId);
            throw;
        }
    }

    /// <summary>
    /// The stream is passed straight to the caller, who owns it and must dispose it.
    /// </summary>
    public async Task<Stream> GetServiceInvoicePdfAsync(string serviceInvoiceId) {
        try {
            return await nfeioServiceInvoicesClient().GetPdfAsync(serviceInvoiceId);
        }
        catch (NFEioClientException ex) {
            logger.LogError(ex, "Fail downloading service invoice {ServiceInvoiceId} PDF on NFE.io", serviceInvoiceId);
            throw;
        }
    }

    public async Task<Stream> GetServiceInvoiceXmlAsync(string serviceInvoiceId) {
        try {
            return await nfeioServiceInvoicesClient().GetXmlAsync(serviceInvoiceId);
        }
        catch (NFEioClientException ex) {
            logger.LogError(ex, "Fail downloading service invoice {ServiceInvoiceId} XML on NFE.io", serviceInvoiceId);
            throw;
        }
    }
}
