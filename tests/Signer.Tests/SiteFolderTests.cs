/*
 * Drives the site's folder controller on the host the test base starts: a top-level folder is
 * created and listed, a document is created inside a folder, and a folder holding a document is
 * deleted. Each step runs in its own DI scope, so every controller call gets fresh scoped services
 * and database context, and each step reads what the previous one saved. The deletion test then
 * looks in Hangfire's process-wide storage for the webhook job that the delete enqueued.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Folders;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authentication;
using Hangfire;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;

namespace Signer.Tests;

/// <summary>
/// Folders through the site's controller: an organization's administrator creates one at the top level,
/// which the organization's list shows to the holders of its root folder role.
/// </summary>
public class SiteFolderTests : SignerHostTests
{
    protected override string[] Settings => ["--SignatureTypes:Enabled=true"];

    [Fact]
    public async Task AnAdministratorCreatesATopLevelFolderThatTheRootFolderRoleLists()
    {
        // Creation and listing use separate scopes, so the list runs on a new context and sees
        // only what the creation saved.
        using (var scope = host.Services.CreateScope())
            await controller<FoldersController>(scope).Create(new FolderCreateRequest { Name = "Contracts", OrganizationId = org.Id });

        using (var scope = host.Services.CreateScope())
        {
            // Only the list call gets the Administrator and RootFolder roles; the folder it shows
            // was made by the earlier caller.
            var list = await controller<FoldersController>(scope, Roles.Administrator, Roles.RootFolder).List(new PaginatedSearchParams(), org.Id);
            // Assert.Single fails if the list holds any folder besides "Contracts".
            Assert.Equal("Contracts", Assert.Single(list.Items).Name);
        }
    }

    [Fact]
    public async Task AMemberAddsADocumentToAnExistingFolder()
    {
        // Bia is saved first so the approver flow action below can refer to an existing user by Id
        // and e-mail.
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        FolderInfoModel folder;
        using (var scope = host.Services.CreateScope())
            folder = await controller<FoldersController>(scope).Create(new FolderCreateRequest { Name = "Contracts", OrganizationId = org.Id });

        using (var scope = host.Services.CreateScope())
        {
            var documents = controller<DocumentsController>(scope, Roles.Signer);
            // The Signer role comes through the controller call; the document-creator root role is
            // added to the same caller before Create.
            documents.User.SetRootRole(RootRoles.DocumentCreator);
            // The create request names its file only by the id "upload-1" in the Uploads folder,
            // so the PDF must be stored under that id first.
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "upload-1", pdf());
            // Create returns one entry per created document; one file yields exactly one, whose id
            // is kept.
            var id = Assert.Single(await documents.Create(new CreateDocumentRequest
            {
                OrganizationId = org.Id,
                FolderId = folder.Id,
                Files = [new FileUploadModel { Id = "upload-1", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
                FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }],
                Observers = [],
            })).DocumentId;
            // The null-forgiving operator means a missing row fails with a NullReferenceException
            // rather than an assertion message.
            Assert.Equal(folder.Id, (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Documents.FindAsync(id))!.FolderId);
        }
    }

    [Fact]
    public async Task DeletingAFolderWithItsDocumentsTellsTheWebhooksTheyWereDeletedByTheFolder()
    {
        // The organization gets one webhook, and in the next scope its subscription's
        // HasActiveWebhooks flag is set and saved, both before the folder exists.
        await addAsync(new Webhook { Id = Guid.NewGuid(), SubscriptionId = org.Id, Url = "https://hooks.example.com/", AuthType = WebhookAuthenticationTypes.None, CreationDate = DateTimeOffset.Now });
        using (var scope = host.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            (await db.Subscriptions.FindAsync(org.Id))!.HasActiveWebhooks = true;
            await db.SaveChangesAsync();
        }
        FolderInfoModel folder;
        using (var scope = host.Services.CreateScope())
            folder = await controller<FoldersController>(scope).Create(new FolderCreateRequest { Name = "Contracts", OrganizationId = org.Id });
        using (var scope = host.Services.CreateScope())
        {
            var documents = controller<DocumentsController>(scope, Roles.Signer);
            documents.User.SetRootRole(RootRoles.DocumentCreator);
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "upload-1", pdf());
            // Ana is the document's only approver; the document itself is the one the folder
            // deletion has to report.
            await documents.Create(new CreateDocumentRequest
            {
                OrganizationId = org.Id,
                FolderId = folder.Id,
                Files = [new FileUploadModel { Id = "upload-1", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
                FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Id = ana.Id, Name = ana.Name, Email = ana.EmailAddress } }],
                Observers = [],
            });
        }

        // NoAction is the delete action under test; the job checked below is the one this call
        // enqueues.
        using (var scope = host.Services.CreateScope())
            await controller<FoldersController>(scope).Delete(folder.Id, new FolderDeleteRequest { DeleteAction = DeleteAction.NoAction });

        // Reads up to 100 jobs from the Low queue of JobStorage.Current, the process-wide Hangfire
        // storage; Single with this predicate requires exactly one RunDocumentDeletedAsync job
        // among them.
        var job = Assert.Single(JobStorage.Current.GetMonitoringApi().EnqueuedJobs(HangfireQueues.Low, 0, 100), j => j.Value.Job.Method.Name == nameof(IWebhookJob.RunDocumentDeletedAsync)).Value.Job;
        // Args[3] is the fourth argument of the enqueued call, which must say the documents went
        // with their folder.
        Assert.Equal(DocumentsDeletedAction.DeletedByFolder, job.Args[3]);
    }
}
