/*
 * Takes one document through create, original download and cancel on the site's documents
 * controller, using the DocumentCreator root role. The stored status is then checked from a second
 * scope, so it is read from the database rather than from the first scope's tracked entity.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authentication;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;

namespace Signer.Tests;

/// <summary>
/// Documents through the site's controller: Ana uploads a contract for Bia to approve, reads its original (the
/// site keeps the PDF as it normalized it) and cancels it.
/// </summary>
public class SiteDocumentsControllerTests : SignerHostTests
{
    protected override string[] Settings => ["--SignatureTypes:Enabled=true"];

    [Fact]
    public async Task ADocumentIsCreatedReadAndCancelled()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        var content = pdf();

        Guid id;
        using (var scope = host.Services.CreateScope())
        {
            var documents = controller<DocumentsController>(scope);
            documents.User.SetRootRole(RootRoles.DocumentCreator);
            // The controller reads the file from the Uploads folder by the id given in the
            // request, so it must be stored there before Create.
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "upload-1", content);
            id = Assert.Single(await documents.Create(new CreateDocumentRequest
            {
                OrganizationId = org.Id,
                Files = [new FileUploadModel { Id = "upload-1", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
                FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Approver, Step = 1, User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }],
                Observers = [],
            })).DocumentId;

            var original = await documents.GetContentB64(id, DocumentDownloadTypes.Original);
            // The original download begins with the PDF header bytes and keeps the PDF content
            // type.
            Assert.Equal(("%PDF", "application/pdf"), (System.Text.Encoding.ASCII.GetString(original.Bytes, 0, 4), original.ContentType));
            await documents.Cancel(id, new CancelDocumentRequest { Reason = "wrong contract" });
        }
        // A fresh context avoids the first scope's cached entity, so Canceled here is what Cancel
        // saved.
        using (var scope = host.Services.CreateScope())
            Assert.Equal(DocumentStatus.Canceled, (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Documents.FindAsync(id))!.Status);
    }
}
