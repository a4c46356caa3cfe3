/*
 * Runs the site's organization, contact, document and batch controllers against the test host,
 * with the test organization, Ana and any users, applications or subscriptions a test adds. Each
 * test opens one scope, gets its controllers from it and checks the results through the
 * controllers or through the database context of the same scope. Failed requests are checked by
 * the error code name that appears in the exception text. The host allows one webhook per
 * organization.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Organizations.Contacts;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Organizations through the site's controllers: an admin creates one and manages its users, Ana keeps its
/// contacts, and batches are followed through the batches controller.
/// </summary>
public class SiteOrganizationsTests : SignerHostTests
{
    /// <summary>
    /// The limit of one webhook per organization is what lets the webhook test hit the refusal on
    /// its second add.
    /// </summary>
    protected override string[] Settings => ["--General:MaxWebhooksPerOrganization=1"];

    [Fact]
    public async Task AnAdminCreatesAnOrganizationAndManagesItsUsers()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        using var scope = host.Services.CreateScope();
        var admin = controller<AdminOrganizationsController>(scope);

        var acme = await admin.Post(new OrganizationPostRequest { Name = "Acme" });
        // Bia is added to the new organization with an access profile whose only flag is Manager.
        var user = await admin.AdminPostUser(acme.Id, new OrganizationUserPostRequest
        {
            Id = bia.Id, Name = "Bia", Email = bia.EmailAddress, AccessProfile = new AccessProfileModel { Manager = true },
        });
        // The search is by name with personal set to false, and it has to find Acme alone.
        var listed = await admin.List(new PaginatedSearchParams { Q = "Acme", Limit = 10 }, personal: false);

        Assert.Equal((bia.Id, "Acme"), (user.Id, Assert.Single(listed.Items).Name));
        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // The Manager profile gives Bia both the signer and manager roles. Both sides are ordered,
        // so the stored order does not matter.
        Assert.Equal(new[] { Roles.Signer, Roles.Manager }.Order(), (await db.SubscriptionAccess.AsNoTracking().SingleAsync(a => a.SubscriptionId == acme.Id && a.AgentId == bia.Id)).Roles.Order());

        // Removing the user keeps the access row but clears its roles, so SingleAsync still finds
        // it.
        await admin.DeleteUser(acme.Id, bia.Id);
        Assert.Empty((await db.SubscriptionAccess.AsNoTracking().SingleAsync(a => a.SubscriptionId == acme.Id && a.AgentId == bia.Id)).Roles);
    }

    [Fact]
    public async Task AnOrganizationsUsersApplicationsAndSettingsAreManagedThroughIt()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        var erp = await addAsync(new Application { Id = Guid.NewGuid(), Name = "Erp", SubscriptionId = org.Id });
        // An application with no organization set, to check that the organization's list leaves it
        // out.
        await addAsync(new Application { Id = Guid.NewGuid(), Name = "Elsewhere" });
        using var scope = host.Services.CreateScope();
        var orgs = controller<OrganizationsController>(scope);

        await orgs.PostUser(org.Id, new OrganizationUserPostRequest { Id = bia.Id, Name = "Bia", Email = bia.EmailAddress });
        Assert.Equal(bia.Id, Assert.Single((await orgs.ListUsersPaginated(org.Id, new PaginatedSearchParams { Limit = 10 })).Items).Id);
        // Only Erp belongs to the test organization, so it is the one application returned.
        var app = Assert.Single(await orgs.GetApplications(org.Id));
        Assert.Equal((erp.Id, "Erp"), (app.Id, app.Name));
        var details = await orgs.GetDetails(org.Id);
        // The caller manages users of the test organization, which is named Org.
        Assert.Equal(("Org", true), (details.Name, details.Permissions.ManageUsers));

        // The settings page sends every section; the mail colors are hex digits without '#'.
        UpdateOrganizationSettingsRequest settings(string color) => new()
        {
            PrinterFriendly = new(), ValidationStamp = new(), Reminder = new(), SignatureImage = new(), Tags = new(),
            Mail = new OrganizationMailSettingsData { ButtonBackgroundColor = color, ButtonTextColor = "fff", ThemeColor = "fff", ThemeLinkColor = "fff" },
            General = new OrganizationGeneralSettingsModel { HideDownloadOptionForPendingDocuments = true, ParticipantTitles = ["Witness"] },
        };
        // A color with a leading # is refused with InvalidColor.
        var badColor = await Assert.ThrowsAnyAsync<Exception>(() => orgs.UpdateSettings(org.Id, settings("#1a2b3c")));
        Assert.Contains(nameof(ErrorCodes.InvalidColor), badColor.ToString());
        // The refused update saved nothing, so no general settings exist yet.
        Assert.Null(await orgs.GetGeneralSettings(org.Id));
        await orgs.UpdateSettings(org.Id, settings("1a2b3c"));
        var general = await orgs.GetGeneralSettings(org.Id);
        // The accepted update stored the general section, including its single participant title.
        Assert.Equal((true, "Witness"), (general.HideDownloadOptionForPendingDocuments, Assert.Single(general.ParticipantTitles)));
        // After the deletion the general settings read back as null again.
        await orgs.DeleteGeneralSettings(org.Id);
        Assert.Null(await orgs.GetGeneralSettings(org.Id));
    }

    [Fact]
    public async Task AnOrganizationsWebhooksAreKeptUpToItsLimit()
    {
        using var scope = host.Services.CreateScope();
        var orgs = controller<OrganizationsController>(scope);
        WebhookSettingsData hook(string url) => new() { AuthType = WebhookAuthenticationTypes.HmacHeader, Url = url };

        // The first webhook fits the limit of one and is the only one the details show.
        var added = await orgs.AddWebhook(org.Id, hook("https://hooks.example.com/signer"));
        Assert.Equal(added.Id, Assert.Single((await orgs.GetDetails(org.Id)).Webhooks).Id);
        // A second webhook goes over the limit and is refused with CannotAddMoreWebhooks.
        var second = await Assert.ThrowsAnyAsync<Exception>(() => orgs.AddWebhook(org.Id, hook("https://hooks.example.com/other")));
        Assert.Contains(nameof(ErrorCodes.CannotAddMoreWebhooks), second.ToString());

        await orgs.DeleteWebhook(org.Id, added.Id);
        // After the deletion the organization has no webhooks, so another could be added.
        Assert.Empty((await orgs.GetDetails(org.Id)).Webhooks);
    }

    [Fact]
    public async Task APersonalOrganizationsUsersCannotBeChanged()
    {
        // A subscription with Ana as owner, the personal organization the next request is refused
        // on.
        var personal = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Ana", OwnerId = ana.Id, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        using var scope = host.Services.CreateScope();
        // Adding a user to a personal organization is refused with ProhibitedUserModification,
        // even for its owner.
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => controller<AdminOrganizationsController>(scope).AdminPostUser(personal.Id, new OrganizationUserPostRequest { Id = ana.Id, Name = "Ana" }));
        Assert.Contains(nameof(ErrorCodes.ProhibitedUserModification), refused.ToString());
    }

    [Fact]
    public async Task APersonalOrganizationsOwnerKeepsFolderAccessWhenTheirAccessIsUpdated()
    {
        var personal = await addAsync(new Subscription { Id = Guid.NewGuid(), Name = "Ana", OwnerId = ana.Id, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        var folder = await addAsync(new Folder { Id = Guid.NewGuid(), Name = "contracts", SubscriptionId = personal.Id, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now });
        using var scope = host.Services.CreateScope();

        // Updating the owner's access in the personal organization is the step that has to leave
        // the owner's folder access in place.
        await scope.ServiceProvider.GetRequiredService<Melsano.Signer.Site.Business.UpdateUserAccessService>().UpdateSubscriptionAccessAsync(personal.Id, ana.Id, default);

        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        // Ana has access to the personal organization's folder after the update.
        Assert.True(await db.FolderAccesses.AnyAsync(a => a.FolderId == folder.Id && a.AgentId == ana.Id));
    }

    [Fact]
    public async Task TheDetailsCountDocumentsOfBothPendingStatuses()
    {
        // Two documents in the two pending statuses and one concluded document, all in the test
        // organization.
        foreach (var status in new[] { DocumentStatus.WaitingSignatures, DocumentStatus.DefinitionPending, DocumentStatus.Concluded })
            await addAsync(new Document
            {
                Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
                ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = status, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
                CreatedById = ana.Id, SubscriptionId = org.Id, CreationDate = DateTimeOffset.Now, UpdateDate = DateTimeOffset.Now,
            });
        using var scope = host.Services.CreateScope();

        var details = await controller<OrganizationsController>(scope).GetDetails(org.Id);
        // Both pending statuses count as pending, giving two pending documents and one concluded.
        Assert.Equal((2, 1), (details.TotalPendingDocuments, details.TotalConcludedDocuments));
    }

    [Fact]
    public async Task ContactsAreKeptPerOrganization()
    {
        using var scope = host.Services.CreateScope();
        var contacts = controller<OrganizationContactsController>(scope);

        // A contact created in the test organization is then the only one its list returns.
        var carla = await contacts.CreateAsync(new CreateContactRequest { Name = "Carla", EmailAddress = "carla@example.com", Phone = "+5561999990000" }, org.Id);
        Assert.Equal(carla.Id, Assert.Single((await contacts.ListAsync(new PaginatedSearchParams { Limit = 10 }, org.Id)).Items).Id);
        // A 501-character description is refused with TooLong.
        var tooLong = await Assert.ThrowsAnyAsync<Exception>(() => contacts.CreateAsync(new CreateContactRequest { Name = "Dora", EmailAddress = "dora@example.com", Description = new string('x', 501) }, org.Id));
        Assert.Contains(nameof(ErrorCodes.TooLong), tooLong.ToString());

        await contacts.DeleteAsync(carla.Id, org.Id);
        Assert.Empty((await contacts.ListAsync(new PaginatedSearchParams { Limit = 10 }, org.Id)).Items);
    }

    [Fact]
    public async Task ARestorationBatchIsFollowedThroughTheBatchesController()
    {
        // A canceled document of the test organization, the kind a restoration batch is created
        // for here.
        var doc = await addAsync(new Document
        {
            Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
            ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = DocumentStatus.Canceled, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
            CreatedById = ana.Id, SubscriptionId = org.Id,
        });
        using var scope = host.Services.CreateScope();
        // A simple restoration batch over that one document, created through the documents
        // controller.
        var batch = await controller<DocumentsController>(scope).CreateRestorationBatch(new CreateRestorationBatchRequest { Ids = [doc.Id], Type = DocumentRestorationTypes.Simple });
        var batches = controller<BatchesController>(scope);

        var progress = await batches.GetBatchProgressAsync(batch.Id);
        // Right after creation the batch is a restoration batch, still processing, with one
        // document.
        Assert.Equal((BatchTypes.Restoration, DocumentBatchStatus.Processing, 1), (progress.Type, progress.Status, progress.TotalDocumentsCount));
        Assert.Equal(batch.Id, Assert.Single((await batches.GetDocumentBatches(new PaginatedSearchParams { Limit = 10 })).Items).Id);
        // Right after creation the batch has no restoration results yet.
        Assert.Empty((await batches.GetRestorationBatchResults(batch.Id)).Results);
    }
}
