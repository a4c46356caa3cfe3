/*
 * Tests the site's notification mail path on its real services. One test builds an
 * authentication-code notification with NotificationRepository, sends it through the e-mail sender
 * configured as SendGrid, and reads the JSON that a local HttpListener captured. The others create
 * documents through DocumentsController or DocumentGroupsController, reload them, hand them to
 * NotificationService for Bia with a per-kind limit, and check the notifications or their content.
 * MailApi is static, so one listener serves the whole class and its Bodies list collects posts
 * from every test in it.
 */
using System.Net;
using System.Net.Sockets;
using Melsano.Commons.EmailSender;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentGroups;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.NotificationSenders.Email;
using Melsano.Spa.Engine.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;

namespace Signer.Tests;

/// <summary>
/// Notification mails as the site formats them (its mail formatters and custom localizers) and sends them
/// (its e-mail notification sender), to a mail web API captured on this machine; a participant's notices as the
/// notification service groups them.
/// </summary>
public class SiteMailTests : SignerHostTests
{
    /// <summary>
    /// Static, so the listener and its port exist before Settings builds the host's endpoint
    /// setting, and Bodies is shared by every test of the class.
    /// </summary>
    private static readonly MailApi mailApi = new();

    /// <summary>
    /// The endpoint is the listener's root URL plus "v3/"; the listener's prefix is the root, so it
    /// takes every path the sender posts to.
    /// </summary>
    protected override string[] Settings =>
        ["--SignatureTypes:Enabled=true", "--Email:Type=SendGrid", $"--Email:Endpoint={mailApi.Url}v3/", "--Email:ApiKey=key", "--Email:SenderAddress=noreply@example.com"];

    [Fact]
    public async Task TheElectronicSignatureCodeGoesOutByMail()
    {
        using var scope = host.Services.CreateScope();
        var notifications = scope.ServiceProvider.GetRequiredService<NotificationRepository>();
        // The document lives only in memory; its name "contract" is what fills the template, as
        // the expected text shows.
        var doc = new Document { Id = Guid.NewGuid(), Name = "contract", SubscriptionId = org.Id };
        // The same code 472913 must reach both the subject and the body, which the assertions
        // below check separately.
        var code = new ElectronicSignatureAuthenticationCode { User = ana, UserId = ana.Id, Code = "472913", EmailAddress = ana.EmailAddress, RecipientType = RecipientType.Email };

        // The notification's content is fetched with its own call before the message is built and
        // sent.
        var notification = await notifications.CreateElectronicSignatureAuthenticationCodeNotificationAsync(code, doc);
        await scope.ServiceProvider.GetRequiredService<IEmailNotificationSender>().SendAsync(
            new EmailMessage(notification.Recipient, notification.Subject, await notifications.GetContentAsync(notification), notification.IsContentHtml), isResend: false);

        // Posted as the mail API takes it: to Ana, the code in its subject and text, the site's template filled.
        var mail = Assert.Single(mailApi.Bodies);
        // Matches the serialized JSON exactly, with no spaces around the colon.
        Assert.Contains("\"email\":\"ana@example.com\"", mail);
        Assert.Contains("Authentication code: 472913", mail);
        Assert.Contains("Your code to sign contract is 472913.", mail);
        // No "{{" left means every placeholder of the site's template was filled.
        Assert.DoesNotContain("{{", mail);
    }

    /// <summary>Ana's document with Bia as its approver, or (observed) as its observer.</summary>
    private async Task<Document> documentAsync(User bia, bool observed = false)
    {
        // Creates the document in one scope, then reloads it through DocumentRepository in
        // another; callers read the reloaded document's FlowActions and Observers.
        Guid id;
        using (var scope = host.Services.CreateScope())
        {
            var documents = controller<DocumentsController>(scope, Roles.Signer);
            documents.User.SetRootRole(RootRoles.DocumentCreator);
            // A new upload id for each call, so the two documents made in one test never share a
            // stored file.
            var upload = Guid.NewGuid().ToString("N");
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, upload, pdf());
            // With observed set, Ana approves and Bia observes; otherwise Bia is the approver and
            // there is no observer.
            var approver = observed ? ana : bia;
            id = Assert.Single(await documents.Create(new CreateDocumentRequest
            {
                OrganizationId = org.Id,
                Files = [new FileUploadModel { Id = upload, Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
                FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Id = approver.Id, Name = approver.Name, Email = approver.EmailAddress } }],
                Observers = observed ? [new ObserverCreateModel { User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }] : [],
                DisablePendingActionNotifications = true,
            })).DocumentId;
        }
        using (var scope = host.Services.CreateScope())
            return await scope.ServiceProvider.GetRequiredService<DocumentRepository>().SelectByIdAsync(id);
    }

    /// <summary>
    /// Points the notice at the document's flow action; Single throws if the document has more than
    /// one.
    /// </summary>
    private static ParticipantNotificationDto approval(Document doc) =>
        new() { Doc = doc, Type = ParticipantNotificationType.FlowActionApprover, FlowActionId = doc.FlowActions.Single().Id, RecipientType = ParticipantRecipientType.None };

    /// <summary>Bia's notifications for the items, as the site's notification service creates them (acting for Ana).</summary>
    private async Task<List<Notification>> notifyAsync(IServiceScope scope, User bia, int limit, params ParticipantNotificationDto[] items)
    {
        // The controller is not used; the call is kept only for its effect on this scope before
        // NotificationService is resolved from it.
        controller<DocumentsController>(scope);
        // The limit goes to the collection; for example, 1 with one approval and one observer item
        // gives one of each kind.
        var collection = new ParticipantNotificationCollectionDto(limit);
        foreach (var item in items) collection.Add(item);
        // One dictionary entry keyed by Bia, so every item is a notice for her.
        return await scope.ServiceProvider.GetRequiredService<NotificationService>().CreateNotificationsAsync(
            new Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> { [new NotificationUserDto(bia)] = collection });
    }

    [Fact]
    public async Task AnObservedDocumentIsNotCountedAmongThePendingActionsAndGetsItsObserverNotice()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        var approved = await documentAsync(bia);
        var observed = await documentAsync(bia, observed: true);

        // One document of each kind at a limit of one document per kind.
        using var scope = host.Services.CreateScope();
        // At a limit of one, the single approval fills its own kind and the observer item must
        // still come out as its own notice.
        var notifications = await notifyAsync(scope, bia, 1, approval(approved),
            new ParticipantNotificationDto { Doc = observed, Type = ParticipantNotificationType.Observer, ObserverId = observed.Observers.Single().Id });

        Assert.Contains(notifications, n => n.Type == NotificationType.AddedObserver && n.Recipient == bia.EmailAddress);
    }

    [Fact]
    public async Task APendingActionsDigestLinksEachDocumentsApproval()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        var first = await documentAsync(bia);
        var second = await documentAsync(bia);

        using var scope = host.Services.CreateScope();
        // A limit of 10 admits both approvals into the same notice.
        var notifications = await notifyAsync(scope, bia, 10, approval(first), approval(second));

        // Single with this predicate needs exactly one notification to Bia, the digest holding
        // both documents.
        var content = await scope.ServiceProvider.GetRequiredService<NotificationRepository>().GetContentAsync(notifications.Single(n => n.Recipient == bia.EmailAddress));
        // Each document is linked by its own Key to its approve page, with a ticket parameter.
        Assert.Contains($"document/key/{first.Key}/approve?ticket=", content);
        Assert.Contains($"document/key/{second.Key}/approve?ticket=", content);
    }

    [Fact]
    public async Task TheObserverOfADocumentCreatedInAGroupIsToldTheyObserveIt()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        using (var scope = host.Services.CreateScope())
        {
            var groups = controller<DocumentGroupsController>(scope, Roles.Signer);
            groups.User.SetRootRole(RootRoles.DocumentCreator);
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "upload-1", pdf());
            // Ana is the approver and Bia the observer of the group's only document.
            await groups.Create(new CreateDocumentGroupRequest
            {
                OrganizationId = org.Id,
                Name = "Contracts",
                Documents = [new CreateDocumentGroupDocumentRequest { Document = new CreateDocumentRequest
                {
                    Files = [new FileUploadModel { Id = "upload-1", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
                    FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Id = ana.Id, Name = ana.Name, Email = ana.EmailAddress } }],
                    Observers = [new ObserverCreateModel { User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }],
                } }],
            });
        }

        // Checks the saved notification rows in a new scope; nothing here sends them.
        using (var scope = host.Services.CreateScope())
            Assert.Contains(scope.ServiceProvider.GetRequiredService<AppDbContext>().Notifications, n => n.Type == NotificationType.AddedObserver && n.Recipient == bia.EmailAddress);
    }

    /// <summary>The mail web API's send route on 127.0.0.1: keeps each posted message.</summary>
    private sealed class MailApi
    {
        private readonly HttpListener listener = new();
        public string Url { get; }
        public List<string> Bodies { get; } = new();

        public MailApi()
        {
            // Binding port 0 lets the system pick a free port; it is read, released, and then
            // taken by the HttpListener.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            // The receive loop runs in the background for the life of the process; its task is not
            // awaited.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    // The lock guards Bodies, since the loop adds to it on a pool thread while
                    // tests run on others.
                    using (var reader = new StreamReader(context.Request.InputStream)) lock (Bodies) Bodies.Add(reader.ReadToEnd());
                    // 202 Accepted is the status SendGrid's send API returns on success.
                    context.Response.StatusCode = 202;
                    context.Response.Close();
                }
            });
        }
    }
}
