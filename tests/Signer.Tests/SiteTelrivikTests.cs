/*
 * Checks that TelrivikController.StartAsync refuses a signer whose flow action was created without
 * Telrivik allowed. Inside the host from SignerHostTests, a document is created through
 * DocumentsController from an uploaded PDF with a single signer action. The test then reads that
 * action's id back from the database and asks to start a session for it, expecting an error that
 * names TelrivikSignatureNotAllowed.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Telrivik;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Controllers;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authentication;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using BlobStorage = Melsano.Signer.Site.Services.BlobStorage;

namespace Signer.Tests;

/// <summary>
/// telriVik local-proxy signing through the site's controller: a signer starts a session only where the flow
/// allows telriVik for her action.
/// </summary>
public class SiteTelrivikTests : SignerHostTests
{
    /// <summary>
    /// Signature types and Telrivik are both enabled for the host. The refusal must therefore come
    /// from the action's own settings, not from a switched-off feature.
    /// </summary>
    protected override string[] Settings => ["--SignatureTypes:Enabled=true", "--Telrivik:Enabled=true"];

    [Fact]
    public async Task ASignerWhoseActionDoesNotAllowTelrivikIsRefused()
    {
        using var scope = host.Services.CreateScope();
        var documents = controller<DocumentsController>(scope);
        documents.User.SetRootRole(RootRoles.DocumentCreator);
        // Create reads the file from the uploads folder by its id, so the blob must be stored
        // under that same id before the request is sent.
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "upload-1", pdf());
        var id = Assert.Single(await documents.Create(new CreateDocumentRequest
        {
            OrganizationId = org.Id,
            Files = [new FileUploadModel { Id = "upload-1", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
            FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Signer, Step = 1, User = new ParticipantUserModel { Id = ana.Id, Name = ana.Name, Email = ana.EmailAddress } }],
            Observers = [],
        })).DocumentId;
        // AsNoTracking reads the action as it was saved. SingleAsync also checks that exactly one
        // action exists for the document.
        var action = await scope.ServiceProvider.GetRequiredService<AppDbContext>().FlowActions.AsNoTracking().SingleAsync(a => a.DocumentId == id);

        // ThrowsAnyAsync accepts any exception type. The error code is looked for in the
        // exception's full text, which includes its inner exceptions.
        var refused = await Assert.ThrowsAnyAsync<Exception>(() => controller<TelrivikController>(scope).StartAsync(new StartTelrivikSessionRequest { FlowActionId = action.Id }));
        Assert.Contains(nameof(ErrorCodes.TelrivikSignatureNotAllowed), refused.ToString());
    }
}
