/*
 * Stores two signed documents but puts the signed-file blob of only one into storage. It starts
 * the integrity check through the controller and runs the check job directly in the same scope,
 * without waiting for Hangfire. The state and the error report are then read back through the same
 * controller.
 */
using Hangfire;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Melsano.TelreTo.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Diagnostics: the document integrity check started through DiagnosticsController and run by its
/// job finds the signed document whose signed file is missing from blob storage.
/// </summary>
public class DiagnosticsJobTests : TelreToHostTests
{
    [Fact]
    public async Task Integrity_check_reports_the_signed_document_without_its_signed_file()
    {
        var (kept, lost) = (await signedDocumentAsync(), await signedDocumentAsync());
        using var scope = host.Services.CreateScope();
        // The signed file is stored under the last signature's id. The report line asserted below
        // pairs the lost document with that id, which shows how the check looks up each document's
        // blob.
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.SignedFiles, kept.LastSignatureId!.Value.ToString(), "%PDF"u8.ToArray());
        var diagnostics = controller<DiagnosticsController>(scope);

        await diagnostics.StartDocumentIntegrityCheck();
        await ActivatorUtilities.CreateInstance<DocumentIntegrityCheckJob>(scope.ServiceProvider).RunAsync(JobCancellationToken.Null);

        var state = await diagnostics.GetDocumentIntegrityCheckState();
        // Both documents are processed and exactly one error is counted: 2 processed, 1 error.
        Assert.Equal((DiagnosticCheckStatus.Completed, 2, 1), (state.Status, state.ProcessedCount, state.ErrorCount));
        var report = Assert.IsType<Microsoft.AspNetCore.Mvc.FileStreamResult>(await diagnostics.GetDocumentIntegrityCheckErrors());
        // After the trailing newline is trimmed, the first line is a header. The single remaining
        // line must start with the lost document's id, a comma and its last signature id.
        var lines = (await new StreamReader(report.FileStream).ReadToEndAsync()).TrimEnd().Split('\n');
        Assert.StartsWith($"{lost.Id},{lost.LastSignatureId}", Assert.Single(lines.Skip(1)));
    }

    private async Task<Document> signedDocumentAsync()
    {
        // The document is saved first because the signature refers to it through DocumentId. Its
        // LastSignatureId can only be set once the signature exists.
        var document = await addAsync(new Document { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, ContentType = "application/pdf", FileName = "a.pdf", Length = 4, SignatureType = SignatureTypes.Pades, DateCreated = DateTimeOffset.UtcNow });
        var signature = await addAsync(new Signature { Id = Guid.NewGuid(), DocumentId = document.Id, Status = DocumentStatus.Completed, FileDigest = Guid.NewGuid().ToString("N") });
        // ExecuteUpdateAsync writes straight to the database. The returned in-memory object is
        // therefore updated by hand on the next line, because the assertions read its
        // LastSignatureId.
        await dbAsync(db => db.Documents.Where(d => d.Id == document.Id).ExecuteUpdateAsync(s => s.SetProperty(d => d.LastSignatureId, signature.Id)));
        document.LastSignatureId = signature.Id;
        return document;
    }
}
