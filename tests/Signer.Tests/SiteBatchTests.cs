/*
 * Drives the documents and batches controllers for restoration batches, and prices an invoice with
 * InvoiceService against a table that BillingService validates. The restoration test creates a
 * batch for a canceled document and reads it back from the document side and from the batch side.
 * The pricing test is arithmetic over invoice totals and needs no database rows.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Restoration batches as the documents controller lists them, and invoices priced by the price table the billing
/// rules accept.
/// </summary>
public class SiteBatchTests : SignerHostTests
{
    [Fact]
    public async Task ARunningRestorationIsListedAsOngoing()
    {
        // A canceled document, the state a restoration batch is created for here.
        var doc = await addAsync(new Document
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
            ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.Canceled, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
            CreatedById = ana.Id, SubscriptionId = org.Id,
        });
        using var scope = host.Services.CreateScope();
        var documents = controller<DocumentsController>(scope);

        var batch = await documents.CreateRestorationBatch(new CreateRestorationBatchRequest { Ids = [doc.Id], Type = DocumentRestorationTypes.Document });
        // One of the queried ids is random; only the document in a running batch comes back, so
        // the result has a single entry.
        var ongoing = await documents.ListOngoingRestorations(new BatchOnGoingDocumentsRequest { DocumentIds = [doc.Id, Guid.NewGuid()] });

        var listed = Assert.Single(ongoing);
        // The entry names the batch just created and lists only the canceled document.
        Assert.Equal((batch.Id, doc.Id), (listed.BatchId, Assert.Single(listed.DocumentIds)));
        // The batches page lists it among the ongoing batches too.
        Assert.Contains(await controller<BatchesController>(scope).GetBatchesInProgress(), b => b.Id == batch.Id);
    }

    [Fact]
    public void AnInvoiceIsPricedByThePriceTableTheBillingRulesAccept()
    {
        using var scope = host.Services.CreateScope();
        var invoices = scope.ServiceProvider.GetRequiredService<InvoiceService>();
        var invoice = new Invoice();
        invoice.InvoiceTotals.AddRange([
            new InvoiceTotal { TransactionType = TransactionTypes.Document, Total = 4 },
            new InvoiceTotal { TransactionType = TransactionTypes.Sms, Total = 15 },
            new InvoiceTotal { TransactionType = TransactionTypes.Approval, Total = 9 },
            new InvoiceTotal { TransactionType = TransactionTypes.Signature, Total = 3 },
        ]);
        // Signatures have no price row and Approval is NoCharge, so neither adds anything. The SMS
        // ranges are one capped at 10 and an open range with a null Limit that takes the remaining
        // totals.
        List<TransactionPriceModel> prices = [
            new() { TransactionType = TransactionTypes.Document, PricingType = TransactionPricingTypes.FixedPrice, Price = 2.5m },
            new() { TransactionType = TransactionTypes.Sms, PricingType = TransactionPricingTypes.PerRangePrice, PriceRanges = [new() { Limit = 10, Price = 1m }, new() { Limit = null, Price = 0.5m }] },
            new() { TransactionType = TransactionTypes.Approval, PricingType = TransactionPricingTypes.NoCharge },
        ];
        // The table must pass this validation without an exception before it is used to price the
        // invoice.
        scope.ServiceProvider.GetRequiredService<BillingService>().ValidatePriceTable("PriceTable", prices);

        // 4 x 2.50 + (10 x 1.00 + 5 x 0.50); approvals and the unpriced signatures are free.
        Assert.Equal(22.5m, invoices.CalculateInvoiceTotalsSum(invoice, prices));
    }
}
