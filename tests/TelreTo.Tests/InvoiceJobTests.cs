using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.DocumentKeys;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Services.Invoicing;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Invoices: an invoicing cycle of the subscription bills its unbilled transactions into the
/// invoice of the current period, which the invoices API lists and details with its counts.
/// </summary>
public class InvoiceJobTests : TelreToHostTests
{
    protected override string[] Settings => ["--Invoicing:Enabled=true", "--Invoicing:ProcessingTasks=0"];

    [Fact]
    public async Task Invoicing_cycle_bills_the_subscription_transactions_into_the_period_invoice()
    {
        using var scope = host.Services.CreateScope();
        var keys = controller<DocumentKeysController>(scope);
        var key = await keys.AllocateKey(new AllocateDocumentKeyRequest());
        await keys.Find(key.Key); // a pending document lookup: one transaction

        await scope.ServiceProvider.GetRequiredService<InvoiceService>().ProcessSubscriptionInvoicingCycleAsync(subscription, DateTimeOffset.Now, default);
        var invoices = controller<InvoicesController>(scope);
        var listed = Assert.Single((await invoices.ListPaginated(new() { Limit = 10 })).Items);
        var invoice = await invoices.GetDetailAsync(listed.Id);

        Assert.Equal(subscription.Id, invoice.SubscriptionId);
        Assert.True(invoice.StartDate <= DateTimeOffset.Now && DateTimeOffset.Now < invoice.EndDate);
        var count = Assert.Single(invoice.TransactionCounts);
        Assert.Equal((TransactionTypesV2.PendingDocumentLookup, 1), (count.Type, count.Count));
    }
}
