/*
 * Checks that the admin webhooks controller filters deliveries by organization and reports an
 * unknown delivery as not found.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Admin pages through the site's controllers: the instance's webhook deliveries, listed by organization.
/// </summary>
public class SiteAdminTests : SignerHostTests
{
    /// <summary>
    /// Builds a delivery with a fixed URL, event and payload; a null subscriptionId gives a
    /// delivery that belongs to no organization.
    /// </summary>
    private WebhookDelivery delivery(Guid? subscriptionId, WebhookDeliveryStatus status) => new()
    {
        Id = Guid.NewGuid(), SubscriptionId = subscriptionId, WebhookUrl = "https://hooks.example.com/", EventType = WebhookTypes.DocumentConcluded,
        Status = status, Origin = WebhookDeliveryOrigins.Event, EventId = Guid.NewGuid(), EventDate = DateTimeOffset.Now, Date = DateTimeOffset.Now, Payload = "{}",
    };

    [Fact]
    public async Task AdminsListAnOrganizationsWebhookDeliveries()
    {
        var failed = await addAsync(delivery(org.Id, WebhookDeliveryStatus.Failed));
        // This delivery has no organization, so it must stay out of the filtered list; that is why
        // TotalCount is 1 rather than 2.
        await addAsync(delivery(null, WebhookDeliveryStatus.Succeeded));

        using var scope = host.Services.CreateScope();
        var admin = controller<AdminWebhooksController>(scope);
        var listed = await admin.ListDeliveries(new WebhookDeliveryListParameters { OrganizationId = org.Id, Limit = 10 });
        Assert.Equal((failed.Id, WebhookDeliveryStatus.Failed, 1), (Assert.Single(listed.Items).Id, listed.Items.Single().Status, listed.TotalCount));
        // An unknown id fails, and the exception text carries the NotFound404 code name.
        var missing = await Assert.ThrowsAnyAsync<Exception>(() => admin.GetDelivery(Guid.NewGuid()));
        Assert.Contains(nameof(ErrorCodes.NotFound404), missing.ToString());
    }
}
