/*
 * Integration tests on a running host whose Settings turn on signature types, the validation stamp
 * and, per class, either the signature sheet or the simplified manifest. Each test adds users,
 * puts a PDF into the Uploads folder under the id its FileUploadModel names, and calls
 * DocumentsController. It then reads the document and its marks from the database and the stored
 * PDF from the Documents folder. From these it checks the sheet's page numbers, one
 * auto-positioned signature slot per signer, the stamp drawn on page 1, the manifest page, and
 * which requests are refused with which error code.
 */
using iTextSharp.text.pdf;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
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
/// A document created where automatic signature positioning is the signature sheet and the validation stamp is
/// on: the stored PDF carries the stamp, the document its sheet (a slot per signer) and the marked download the
/// sheet's page.
/// </summary>
public class SiteSignatureSheetTests : SignerHostTests
{
    /// <summary>
    /// Command-line style settings that make the signature sheet the automatic positioning mode and
    /// turn the stamp on.
    /// </summary>
    protected override string[] Settings =>
        ["--SignatureTypes:Enabled=true", "--VisualRepresentation:AutomaticSignaturePositioning=SignatureSheet", "--ValidationStamp:Enabled=true"];

    [Fact]
    public async Task ADocumentGetsItsStampAndSheetWithASlotPerSignerAndMarksOnTheSheetAreRefused()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        using var scope = host.Services.CreateScope();
        var documents = controller<DocumentsController>(scope);
        // Per SiteRoleTests, the DocumentCreator root role grants document creation on the root.
        documents.User.SetRootRole(RootRoles.DocumentCreator);
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "sheet-upload", pdf());
        var request = new CreateDocumentRequest
        {
            OrganizationId = org.Id,
            Files = [new FileUploadModel { Id = "sheet-upload", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
            FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Signer, Step = 1, User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }],
            Observers = [],
        };
        // One uploaded file yields exactly one created document.
        var id = Assert.Single(await documents.Create(request)).DocumentId;

        var db = scope.ServiceProvider.GetRequiredService<AppDbContext>();
        var doc = await db.Documents.AsNoTracking().FirstAsync(d => d.Id == id);
        // The one-page upload is followed by a one-page sheet starting at page 2.
        Assert.Equal((2, 1), (doc.SignatureSheetFirstPage, doc.SignatureSheetPageCount));
        var slot = await db.DocumentMarks.SingleAsync(m => m.DocumentId == id);
        // The single signer gets one auto-positioned signature slot on the sheet's page.
        Assert.Equal((2, true, DocumentMarkType.Signature), (slot.PageNumber, slot.IsAutoPositioned, slot.Type));

        // The stored copy is read from the Documents folder under FileStorageId, not from the
        // upload.
        var stored = new PdfReader(await scope.ServiceProvider.GetRequiredService<BlobStorage>().GetAsync(BlobStorageFolders.Documents, doc.FileStorageId));
        // The stamp is drawn as a form on the page.
        var forms = stored.GetPageN(1).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Xobject);
        // Each XObject on page 1 is decoded as Latin1, which maps every byte to one character. The
        // stamp is found as the form whose stream contains the document key.
        Assert.Contains(forms.Keys.Cast<PdfName>(), name => System.Text.Encoding.Latin1.GetString(PdfReader.GetStreamBytes((PrStream)PdfReader.GetPdfObject(forms.GetAsIndirectObject(name)))).Contains(doc.Key));
        var marked = await documents.GetContentB64(id, DocumentDownloadTypes.MarksInDocument);
        // The download with marks has the upload's page plus the sheet's page.
        Assert.Equal(2, new PdfReader(marked.Bytes).NumberOfPages);

        // A new version's sheet follows its file's pages.
        var twoPages = new MemoryStream();
        // The document must be opened before Add. NewPage starts the second page, and Close
        // flushes everything into the stream before ToArray reads it.
        var pdfDocument = new iTextSharp.text.Document();
        PdfWriter.GetInstance(pdfDocument, twoPages);
        pdfDocument.Open();
        pdfDocument.Add(new iTextSharp.text.Paragraph("Contract"));
        pdfDocument.NewPage();
        pdfDocument.Add(new iTextSharp.text.Paragraph("Annex"));
        pdfDocument.Close();
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "sheet-version", twoPages.ToArray());
        await documents.AddVersion(id, new DocumentAddVersionRequest { File = new FileUploadModel { Id = "sheet-version", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" } });
        // With a two-page version, the sheet and the single slot both move to page 3.
        Assert.Equal(3, (await db.Documents.AsNoTracking().FirstAsync(d => d.Id == id)).SignatureSheetFirstPage);
        Assert.Equal(3, (await db.DocumentMarks.AsNoTracking().SingleAsync(m => m.DocumentId == id)).PageNumber);

        // A participant's mark must be on a page of the upload (the sheet's page is not one).
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "sheet-upload-2", pdf());
        // The same request is reused under a new upload id, so this creation differs from the
        // first only in the file and the pre-positioned mark.
        request.Files = [new FileUploadModel { Id = "sheet-upload-2", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }];
        // The upload has one page, so page 2 would be the sheet's page, and a participant's mark
        // there is refused.
        request.FlowActions[0].PrePositionedMarks = [new Melsano.Signer.Api.DocumentMark.PrePositionedDocumentMarkModel { Type = DocumentMarkType.Signature, PageNumber = 2, TopLeftX = 20, TopLeftY = 20, Width = 60, Height = 30 }];
        var refused = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() => documents.Create(request));
        Assert.Equal(ErrorCodes.InvalidDocumentMarkPosition, refused.ErrorCode);
    }

    [Fact]
    public async Task SignersAddedBeyondTheSheetsSlotsAreRefusedUnlessTheFootnoteIsAccepted()
    {
        // Eleven users: one signer at creation and ten added later to push the flow past the
        // sheet's capacity.
        var users = new List<User>();
        for (var i = 0; i < 11; i++)
            users.Add(await addAsync(new User { Id = Guid.NewGuid(), Name = $"Signer {i}", Subject = $"sub-{i}", EmailAddress = $"signer{i}@example.com" }));
        FlowActionCreateModel signer(User u, int step) => new() { Type = FlowActionType.Signer, Step = step, User = new ParticipantUserModel { Id = u.Id, Name = u.Name, Email = u.EmailAddress } };
        Guid id;
        using (var scope = host.Services.CreateScope())
        {
            var documents = controller<DocumentsController>(scope);
            documents.User.SetRootRole(RootRoles.DocumentCreator);
            await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "sheet-upload-3", pdf());
            id = Assert.Single(await documents.Create(new CreateDocumentRequest
            {
                OrganizationId = org.Id,
                Files = [new FileUploadModel { Id = "sheet-upload-3", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
                FlowActions = [signer(users[0], 1)],
                Observers = [],
            })).DocumentId;
            // Adding ten step-2 signers without accepting the footnote representation fails with
            // SignatureSheetCapacityExceeded.
            var refused = await Assert.ThrowsAnyAsync<Melsano.Spa.Engine.ApiException<ErrorCodes>>(() =>
                documents.EditFlow(id, new DocumentFlowEditRequest { AddedFlowActions = users.Skip(1).Select(u => signer(u, 2)).ToList() }));
            Assert.Equal(ErrorCodes.SignatureSheetCapacityExceeded, refused.ErrorCode);
        }
        // A fresh scope gives the second edit its own controller and database context, apart from
        // the ones whose edit was refused.
        using (var scope = host.Services.CreateScope())
        {
            var documents = controller<DocumentsController>(scope);
            await documents.EditFlow(id, new DocumentFlowEditRequest { AddedFlowActions = users.Skip(1).Select(u => signer(u, 2)).ToList() }, acceptFootnoteVisualRepresentation: true);
            // With the footnote accepted, the edit goes through and the document holds 10
            // auto-positioned marks for its 11 signers.
            Assert.Equal(10, await scope.ServiceProvider.GetRequiredService<AppDbContext>().DocumentMarks.CountAsync(m => m.DocumentId == id && m.IsAutoPositioned));
        }
    }
}

/// <summary>
/// Where the validation stamp settings ask for the simplified manifest, an uploaded PDF gets its manifest page
/// instead; a document switched to the signature sheet gets its sheet after it.
/// </summary>
public class SiteSimplifiedManifestTests : SignerHostTests
{
    /// <summary>
    /// Same host as above but with the simplified manifest on and no signature sheet positioning.
    /// </summary>
    protected override string[] Settings =>
        ["--SignatureTypes:Enabled=true", "--ValidationStamp:Enabled=true", "--ValidationStamp:AddSimplifiedManifest=true"];

    [Fact]
    public async Task TheStoredPdfEndsWithAManifestNamingItsCodeAndSigner()
    {
        var bia = await addAsync(new User { Id = Guid.NewGuid(), Name = "Bia", Subject = "sub-bia", EmailAddress = "bia@example.com" });
        using var scope = host.Services.CreateScope();
        var documents = controller<DocumentsController>(scope);
        documents.User.SetRootRole(RootRoles.DocumentCreator);
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.Uploads, "manifest-upload", pdf());
        var id = Assert.Single(await documents.Create(new CreateDocumentRequest
        {
            OrganizationId = org.Id,
            Files = [new FileUploadModel { Id = "manifest-upload", Name = "contract.pdf", DisplayName = "Contract", ContentType = "application/pdf" }],
            FlowActions = [new FlowActionCreateModel { Type = FlowActionType.Signer, Step = 1, User = new ParticipantUserModel { Id = bia.Id, Name = bia.Name, Email = bia.EmailAddress } }],
            Observers = [],
        })).DocumentId;

        var doc = await scope.ServiceProvider.GetRequiredService<AppDbContext>().Documents.AsNoTracking().FirstAsync(d => d.Id == id);
        var stored = new PdfReader(await scope.ServiceProvider.GetRequiredService<BlobStorage>().GetAsync(BlobStorageFolders.Documents, doc.FileStorageId));
        // The one-page upload plus the manifest page gives two pages.
        Assert.Equal(2, stored.NumberOfPages);
        // The raw content stream of page 2 is decoded as Latin1 so the key and the signer's name
        // can be found as text.
        var manifest = System.Text.Encoding.Latin1.GetString(stored.GetPageContent(2));
        Assert.Contains(doc.Key, manifest);
        Assert.Contains("Bia", manifest);

        // Switched to the signature sheet, the document gets it after the manifest page.
        await documents.UpdateSignerPositioningSettings(id, new DocumentSignerPositioningSettingsModel { AutomaticSignaturePositioning = AutomaticSignaturePositioningModes.SignatureSheet });
        // Switching to the signature sheet places it after page 1 and the manifest on page 2, so
        // it starts at page 3.
        Assert.Equal(3, (await scope.ServiceProvider.GetRequiredService<AppDbContext>().Documents.AsNoTracking().FirstAsync(d => d.Id == id)).SignatureSheetFirstPage);
    }
}
