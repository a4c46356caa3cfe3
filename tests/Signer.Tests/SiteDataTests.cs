/*
 * Runs data-layer repositories and services against real PostgreSQL databases, one per test. Each
 * database is named for its test and dropped and migrated afresh, so earlier runs leave nothing
 * behind. Every test builds its rows with local helper functions and saves them together. It then
 * constructs the repository by hand with only the collaborators the query needs, passing null for
 * the rest, and checks which rows one query returns. The webhook and email tracking tests also
 * write through the code under test and read the change back.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Queries of the site's data layer that the jobs' answers rest on, on PostgreSQL.
/// </summary>
public class SiteDataTests
{
    [Fact]
    public async Task WebhookUnavailabilityAlertsGoOnUntilTheWebhookIsPausedByThem()
    {
        // Each test uses its own database name, so tests never share rows.
        using var db = SiteDatabaseTests.NewContext("signer_webhook_alerts");
        // Dropping and then migrating yields an empty schema at the current migration.
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var sub = new Subscription { Name = "Org" };
        db.Subscriptions.Add(sub);
        var now = DateTimeOffset.UtcNow;
        // Adds an unsaved webhook that has alerts on and is not paused unless told otherwise.
        Webhook hook(string url, WebhookUnavailabilityAlertLevel level, DateTimeOffset? since, bool paused = false, bool alerts = true)
        {
            var w = new Webhook
            {
                Id = Guid.NewGuid(), Subscription = sub, Url = url, AuthType = WebhookAuthenticationTypes.None, IsPaused = paused,
                UnavailabilityAlertsEnabled = alerts, UnavailableSince = since, UnavailabilityAlertLevel = level, CreationDate = now,
            };
            db.Webhooks.Add(w);
            return w;
        }
        // Down three days, alerts on, not paused, and at a level below the pausing one. This
        // webhook and the next are both due.
        hook("https://a/oneday", WebhookUnavailabilityAlertLevel.OneDay, now.AddDays(-3));
        hook("https://a/twodays", WebhookUnavailabilityAlertLevel.TwoDaysWithoutPausing, now.AddDays(-3));
        // Already at the level that paused it, so there is nothing more to alert.
        hook("https://a/paused-by-alerts", WebhookUnavailabilityAlertLevel.PausedAfterTwoDays, now.AddDays(-3));
        // A paused webhook, or one with alerts off, is skipped however long it has been down.
        hook("https://a/paused", WebhookUnavailabilityAlertLevel.None, now.AddDays(-3), paused: true);
        hook("https://a/no-alerts", WebhookUnavailabilityAlertLevel.None, now.AddDays(-3), alerts: false);
        // Down only an hour, which is later than the eight-hour cutoff, so not due yet.
        hook("https://a/recent", WebhookUnavailabilityAlertLevel.None, now.AddHours(-1));
        // Never marked unavailable, so not due despite its EightHours level. It is used to test
        // MarkAvailableAsync.
        var healthy = hook("https://a/healthy", WebhookUnavailabilityAlertLevel.EightHours, null);
        await db.SaveChangesAsync();
        var repository = new WebhookRepository(db);

        // The cutoff is eight hours before now, passed as a UTC DateTime.
        var due = await repository.SelectUnavailableForAlertAsync(now.AddHours(-8).UtcDateTime);

        Assert.Equal(["https://a/oneday", "https://a/twodays"], due.Select(w => w.Url).Order().ToArray());

        // Coming back clears the alert level too, so a later outage starts over.
        await repository.MarkAvailableAsync(healthy.Id);
        // Clearing the tracker makes the next query read the row from the database rather than
        // return the tracked entity.
        db.ChangeTracker.Clear();
        Assert.Equal(WebhookUnavailabilityAlertLevel.None, (await db.Webhooks.SingleAsync(w => w.Id == healthy.Id)).UnavailabilityAlertLevel);
    }

    [Fact]
    public async Task RemindersDueBeforeTomorrowAreTakenEarliestFirstExceptOnPausedDocuments()
    {
        using var db = SiteDatabaseTests.NewContext("signer_reminders");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var user = new User { Name = "Ana", EmailAddress = "ana@example.com" };
        var sub = new Subscription { Name = "Org" };
        // Each reminder gets its own document with a pending step-1 signer for the same user, so
        // only the document status and the date vary.
        Reminder reminder(DocumentStatus status, DateTimeOffset next)
        {
            var doc = new Document
            {
                Id = Guid.NewGuid(), Name = "contract", Key = Guid.NewGuid().ToString("N")[..10], Filename = "contract.pdf", FileSize = 1, MimeType = "application/pdf",
                ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = status, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
                CreatedBy = user, Subscription = sub,
            };
            var signer = new Melsano.Signer.Site.Entities.Signer { Id = Guid.NewGuid(), Step = 1, Status = ActionStatus.Pending, User = user, Document = doc };
            var r = new Reminder { Id = Guid.NewGuid(), FlowAction = signer, RemainingNotifications = 3, NextNotificationDate = next, CreationDate = DateTimeOffset.UtcNow };
            db.Add(r);
            return r;
        }
        var now = DateTimeOffset.UtcNow;
        var late = reminder(DocumentStatus.Opened, now.AddHours(20));
        var overdue = reminder(DocumentStatus.Opened, now.AddDays(-2));
        // Due within the hour, but its document is paused, so never taken.
        reminder(DocumentStatus.Paused, now.AddHours(1));
        // Three days out, past tomorrow.
        reminder(DocumentStatus.Opened, now.AddDays(3));
        // Due in two hours, the earliest after the overdue reminder.
        reminder(DocumentStatus.Opened, now.AddHours(2));
        await db.SaveChangesAsync();

        // A round takes at most two reminders.
        var repository = new ReminderRepository(db, Options.Create(new ReminderConfig { MaxNumberOfRemindersPerScheduleJobRound = 2 }));
        var due = await repository.SelectUntilTomorrowAsync();

        // Capped per round: the earliest two; the one due in 20 hours waits for a later round.
        Assert.Equal([overdue.Id, due[1].Id], due.Select(r => r.Id).ToArray());
        // Compared to the second, because PostgreSQL keeps microseconds while .NET ticks are
        // finer.
        Assert.Equal(now.AddHours(2).ToUnixTimeSeconds(), due[1].NextNotificationDate.ToUnixTimeSeconds());
        Assert.DoesNotContain(due, r => r.Id == late.Id);
    }

    [Fact]
    public async Task EmailTrackingRecordsTheFirstReadOnceAndEachFollowedLinkWithItsText()
    {
        using var db = SiteDatabaseTests.NewContext("signer_email_tracking");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var notification = new Notification { Id = Guid.NewGuid(), Recipient = "ana@example.com", Subject = "s", Content = "c", CreationDate = DateTimeOffset.UtcNow };
        db.Notifications.Add(notification);
        await db.SaveChangesAsync();
        // An ephemeral protection provider keeps keys in memory for this test only. Tracking URLs
        // are built on SiteUrl.
        var tracking = new EmailTrackingService(Options.Create(new GeneralConfig { SiteUrl = "https://signer.test/" }), new EphemeralDataProtectionProvider(),
            db, NullLogger<EmailTrackingService>.Instance, Options.Create(new OidcConfig()));

        // TrackEmail adds an img pixel and rewrites the link so that its query carries the
        // original URL as l, plus n and t values.
        var html = tracking.TrackEmail("<html><body><a class=\"button-link\" href=\"https://signer.test/sign\">Sign</a></body></html>", notification.Id);

        var doc = new HtmlAgilityPack.HtmlDocument();
        doc.LoadHtml(html);
        var pixel = System.Web.HttpUtility.ParseQueryString(new Uri(doc.DocumentNode.SelectSingleNode("//img").GetAttributeValue("src", "")).Query);
        // The href is HTML-decoded first, so escaped separators in the markup become plain query
        // separators.
        var link = System.Web.HttpUtility.ParseQueryString(new Uri(System.Net.WebUtility.HtmlDecode(doc.DocumentNode.SelectSingleNode("//a").GetAttributeValue("href", ""))).Query);
        Assert.Equal("https://signer.test/sign", link["l"]);
        // The genuine pixel comes first, then one with the same n and a fresh GUID as t. Only one
        // read evidence results.
        await tracking.SavePixelAsync(Guid.Parse(pixel["t"]!), pixel["n"]!, "10.0.0.1");
        await tracking.SavePixelAsync(Guid.NewGuid(), pixel["n"]!, "10.0.0.1");
        // The visit is recorded with the anchor's text, Sign.
        await tracking.SaveLinkAsync(link["n"]!, link["t"]!, "10.0.0.1");

        var evidences = await db.NotificationEvidences.Where(e => e.NotificationId == notification.Id).ToListAsync();
        Assert.Single(evidences, e => e.Type == NotificationEvidenceTypes.EmailReadPixel);
        Assert.Equal("Sign", Assert.Single(evidences, e => e.Type == NotificationEvidenceTypes.LinkVisit).Text);
    }

    [Fact]
    public async Task TheReceiptGatewaysWebhookFindsItsReceiptByTheGatewaysKey()
    {
        using var db = SiteDatabaseTests.NewContext("signer_receipt_key");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        // Both receipts belong to one paid invoice and one gateway, and differ only in their
        // gateway keys.
        var invoice = new Invoice { Month = 12, Year = 2026, Status = InvoiceStatus.Paid, Subscription = new Subscription { Name = "Org" } };
        Receipt receipt(string key) => new()
        {
            Id = Guid.NewGuid(), Invoice = invoice, ReceiptGateway = ReceiptGatewayTypes.NFEio, GatewayReceiptKey = key, GatewayCompanyKey = "company",
            CityServiceCode = "0107", CreationDate = DateTimeOffset.UtcNow, UpdateDate = DateTimeOffset.UtcNow,
        };
        var wanted = receipt("nfe-2");
        db.AddRange(receipt("nfe-1"), wanted);
        await db.SaveChangesAsync();
        var repository = new ReceiptRepository(db, new Melsano.Signer.Site.Business.ExceptionBuilder(null!), Options.Create(new TotalsConfig()));

        // The key picks nfe-2 out of the two. An unknown key returns null.
        Assert.Equal(wanted.Id, (await repository.SelectByGatewayKeyAsync(ReceiptGatewayTypes.NFEio, "nfe-2"))?.Id);
        Assert.Null(await repository.SelectByGatewayKeyAsync(ReceiptGatewayTypes.NFEio, "nfe-3"));
    }

    [Fact]
    public async Task APrepaidPlanInvoiceTotalsItsLatestPlanChargeAndEveryOtherCharge()
    {
        using var db = SiteDatabaseTests.NewContext("signer_charges");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var invoice = new Invoice { Month = 12, Year = 2026, Status = InvoiceStatus.Pending, Subscription = new Subscription { Name = "Org" } };
        db.Invoices.Add(invoice);
        await db.SaveChangesAsync();
        var charges = new Melsano.Signer.Site.Business.ChargeRepository(db, new TimeService(NullLogger<TimeService>.Instance));

        // The first plan charge is saved before the pause, so the second plan charge is the later
        // one.
        await charges.CreatePlanAsync(invoice, Guid.NewGuid(), 100m);
        await db.SaveChangesAsync();
        await Task.Delay(20);
        await charges.CreatePlanAsync(invoice, Guid.NewGuid(), 120m);
        // Additional charges of 15 and -10 net to 5.
        await charges.CreateInvoiceAdditionalAsync(invoice, Guid.NewGuid(), 15m);
        await charges.CreateInvoiceAdditionalAsync(invoice, Guid.NewGuid(), -10m);
        await db.SaveChangesAsync();

        // Only the latest plan charge counts: 120 + 15 - 10 = 125, and the earlier 100 is left
        // out.
        Assert.Equal(125m, await charges.CalculatePrepaidPlanInvoiceValueAsync(invoice.Id));
        // A given plan value takes the place of the stored one: 200 + 15 - 10 = 205.
        Assert.Equal(205m, await charges.CalculatePrepaidPlanInvoiceValueAsync(invoice.Id, 200m));
    }

    [Fact]
    public async Task AParticipantListsTheDocumentsWaitingOnThemApartFromTheConcludedOnes()
    {
        using var db = SiteDatabaseTests.NewContext("signer_participant_list");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var user = new User { Name = "Ana", EmailAddress = "ana@example.com" };
        var other = new User { Name = "Bia", EmailAddress = "bia@example.com" };
        var sub = new Subscription { Name = "Org" };
        // Each document links the participant through a DocumentUser with a flow action. pending
        // says whether it waits on them. Bia creates every document.
        Document doc(string name, DocumentStatus status, User participant, bool pending)
        {
            var d = new Document
            {
                Id = Guid.NewGuid(), Name = name, Key = Guid.NewGuid().ToString("N")[..10], Filename = name + ".pdf", FileSize = 1, MimeType = "application/pdf",
                ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = status, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
                CreatedBy = other, Subscription = sub,
            };
            db.Add(new DocumentUser { Id = Guid.NewGuid(), Document = d, User = participant, IsPending = pending, UserHasFlowAction = true });
            return d;
        }
        // Not started and waiting on Ana.
        var waiting = doc("waiting", DocumentStatus.NotStarted, user, pending: true);
        // In progress, but waiting on someone other than Ana.
        var otherStep = doc("other-step", DocumentStatus.Opened, user, pending: false);
        // Completed, so it is listed only among the concluded documents.
        var concluded = doc("concluded", DocumentStatus.Completed, user, pending: false);
        // Bia's own participation, so it never appears in Ana's lists.
        doc("not-mine", DocumentStatus.NotStarted, other, pending: true);
        await db.SaveChangesAsync();
        var mc = new ModelConverter(null!, new SocialNameFormatter(Options.Create(new SocialNameConfig())), null!, Options.Create(new Melsano.Spa.Engine.Configuration.GeneralConfig()),
            null!, null!, Options.Create(new OidcConfig()), null!, null!, Options.Create(new VisualRepresentationConfig()));
        var repository = new DocumentUserRepository(db, mc, new Melsano.Signer.Site.Business.ExceptionBuilder(null!), Options.Create(new BatchesConfig()),
            new DocumentTagRepository(db), Options.Create(new TotalsConfig()), Options.Create(new IdentifierScopeConfig()),
            new DocumentUserDenormalizationState(Options.Create(new AppGeneralConfig())), Options.Create(new SocialNameConfig()));
        async Task<string[]> list(Melsano.Signer.Api.Documents.DocumentListParameters p)
            => (await repository.SelectPaginatedByUserAsync(p, user.Id, new System.Security.Claims.ClaimsPrincipal())).Items.Select(m => m.Name).Order().ToArray();

        // Pending lists both unfinished documents, whoever they wait on. PendingForMe narrows the
        // list to the one waiting on Ana.
        Assert.Equal(["other-step", "waiting"], await list(new() { Status = DocumentFilterStatus.Pending }));
        Assert.Equal(["concluded"], await list(new() { IsConcluded = true }));
        Assert.Equal(["waiting"], await list(new() { Status = DocumentFilterStatus.Pending, PendingForMe = true }));
        // A list row tells the participant it waits on them.
        var row = (await repository.SelectPaginatedByUserAsync(new() { PendingForMe = true }, user.Id, new System.Security.Claims.ClaimsPrincipal())).Items.Single();
        Assert.True(row.PendingForUser);
        // IsOwner is false because Bia created the document.
        Assert.False(row.IsOwner);
    }

    [Fact]
    public async Task AUserListsTheFoldersTheyReachUnlessTheirRootFolderRoleShowsAll()
    {
        using var db = SiteDatabaseTests.NewContext("signer_folder_list");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var user = new User { Name = "Ana", EmailAddress = "ana@example.com" };
        var sub = new Subscription { Name = "Org" };
        // Adds a folder under parent. A null parent makes it a top-level folder.
        Folder folder(string name, Folder parent) { var f = new Folder { Id = Guid.NewGuid(), Name = name, Subscription = sub, ParentFolder = parent }; db.Add(f); return f; }
        var top = folder("top", null);
        var shared = folder("shared", top);
        // No access row reaches hidden.
        folder("hidden", top);
        db.Add(new FolderAccess { Id = Guid.NewGuid(), Folder = shared, Agent = user, FolderRoles = [Roles.Basic] });
        // Ana can reach both top and shared.
        db.Add(new FolderAccess { Id = Guid.NewGuid(), Folder = top, Agent = user, FolderRoles = [Roles.Basic] });
        await db.SaveChangesAsync();
        var mc = new ModelConverter(null!, new SocialNameFormatter(Options.Create(new SocialNameConfig())), null!, Options.Create(new Melsano.Spa.Engine.Configuration.GeneralConfig()),
            null!, null!, Options.Create(new OidcConfig()), null!, null!, Options.Create(new VisualRepresentationConfig()));
        var repository = new FolderRepository(mc, db, new Melsano.Signer.Site.Business.ExceptionBuilder(null!), null!, Options.Create(new AppGeneralConfig()));
        var principal = new System.Security.Claims.ClaimsPrincipal(new System.Security.Claims.ClaimsIdentity());
        // The principal carries only Ana's agent id and no organization role yet.
        Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetAgentId(principal, user.Id);
        async Task<string[]> list() => (await repository.SelectPaginatedAsync(new Melsano.Spa.Api.PaginatedSearchParams(), principal, sub.Id, null, false))
            .Items.Select(f => f.Name).Order().ToArray();

        // Without the root folder role only the reachable folders below the top level are listed.
        Assert.Equal(["shared"], await list());
        Melsano.Spa.Engine.Authentication.ClaimsPrincipalExtensions.SetRole(principal, sub.Id, Roles.RootFolder);
        // With the RootFolder role on the organization, every folder is listed, hidden and top
        // included.
        Assert.Equal(["hidden", "shared", "top"], await list());
    }

    [Fact]
    public async Task RecoverableDocumentsAreThoseOfTheRestoreScopeOrUndoneByTheAgent()
    {
        using var db = SiteDatabaseTests.NewContext("signer_recoverable");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var agent = new User { Name = "Ana", EmailAddress = "ana@example.com" };
        var other = new User { Name = "Bia", EmailAddress = "bia@example.com" };
        var inScope = new Subscription { Name = "A" };
        var outOfScope = new Subscription { Name = "B" };
        // Bia creates every document. StatusUpdatedBy records who undid it.
        void doc(string name, Subscription sub, DocumentStatus status, bool deleted = false, User undoneBy = null) => db.Add(new Document
        {
            Id = Guid.NewGuid(), Name = name, Key = Guid.NewGuid().ToString("N")[..10], Filename = name + ".pdf", FileSize = 1, MimeType = "application/pdf",
            ChecksumMd5 = "0", FileStorageId = Guid.NewGuid().ToString(), Status = status, SignedDocument = new SignedDocument { Id = Guid.NewGuid() },
            CreatedBy = other, Subscription = sub, IsDeleted = deleted, StatusUpdatedBy = undoneBy,
        });
        doc("deleted-a", inScope, DocumentStatus.NotStarted, deleted: true);
        doc("canceled-a", inScope, DocumentStatus.Canceled);
        doc("pending-a", inScope, DocumentStatus.NotStarted);
        // Outside the restore scope but undone by the agent, so still recoverable.
        doc("deleted-b-by-agent", outOfScope, DocumentStatus.NotStarted, deleted: true, undoneBy: agent);
        // Outside the scope and undone by Bia, so never listed.
        doc("deleted-b", outOfScope, DocumentStatus.NotStarted, deleted: true, undoneBy: other);
        await db.SaveChangesAsync();
        var mc = new ModelConverter(null!, new SocialNameFormatter(Options.Create(new SocialNameConfig())), null!, Options.Create(new Melsano.Spa.Engine.Configuration.GeneralConfig()),
            null!, null!, Options.Create(new OidcConfig()), null!, null!, Options.Create(new VisualRepresentationConfig()));
        var repository = new DocumentRepository(db, new Melsano.Signer.Site.Business.ExceptionBuilder(null!), mc, null!, new DocumentTagRepository(db),
            Options.Create(new AppGeneralConfig()), Options.Create(new TotalsConfig()), null!, Options.Create(new IdentifierScopeConfig()));
        // The scope covers organization A only. true selects deleted documents; false selects the
        // other recoverable ones.
        async Task<string[]> list(bool deleted) => (await repository.SelectRecoverablePaginatedAsync(SubscriptionScope.Of(inScope.Id),
            new Melsano.Signer.Api.Documents.DocumentListParameters { IsDeleted = deleted, Length = 10 }, deleted, agent.Id)).Items.Select(m => m.Name).Order().ToArray();

        // The deleted document in scope, plus the out-of-scope one the agent undid.
        Assert.Equal(["deleted-a", "deleted-b-by-agent"], await list(true));
        // The pending document is not recoverable, so only the canceled one is listed.
        Assert.Equal(["canceled-a"], await list(false));
    }
}
