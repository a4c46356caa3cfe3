/*
 * Seeds a signed document, a document key made from its id, and its signer models stored as JSON
 * in blob storage, then reads all of them back through the documents controller. A second test
 * issues a blob download token and checks that the download controller serves the blob with it and
 * refuses a token whose ending was altered.
 */
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignatureSessions;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Documents: a signed document of the subscription is listed, read with its formatted key and
/// original file link, found by that key (in any case) and has its stored signers listed; a stored
/// blob is downloaded with the token issued for it.
/// </summary>
public class DocumentJobTests : TelreToHostTests
{
    [Fact]
    public async Task Document_is_listed_read_and_found_by_its_key()
    {
        var document = await addAsync(new Document { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, ContentType = "application/pdf", FileName = "a.pdf", Length = 42, SignatureType = SignatureTypes.Pades, DateCreated = DateTimeOffset.UtcNow, SignerModelsVersion = 3 });
        // The key text is the document id in upper-case hex without dashes. The key is linked to
        // the document before it is saved, so a lookup by key returns the document.
        var key = DocumentKey.Create(subscription.Id, document.Id.ToString("N").ToUpperInvariant());
        key.DocumentId = document.Id;
        await addAsync(key);
        using var scope = host.Services.CreateScope();
        var signingTime = new DateTimeOffset(2026, 12, 1, 10, 0, 0, TimeSpan.Zero);
        // The signer models are kept in blob storage under the document's id. GetSigners must
        // return the stored signing time unchanged.
        await scope.ServiceProvider.GetRequiredService<IBlobStorage<BlobStorageFolders>>().PutAsJsonAsync(BlobStorageFolders.SignerModels, document.Id, new List<SignerModel> { new() { SigningTime = signingTime } });
        var documents = controller<DocumentsController>(scope);

        var listed = Assert.Single((await documents.List(new() { Limit = 10 })).Items);
        var read = await documents.Get(document.Id);
        // The formatted key is looked up in lower case, so matching must ignore case.
        var found = await documents.FindByKey(read.FormattedKey.ToLowerInvariant());

        Assert.Equal(document.Id, listed.Id);
        Assert.Equal(("a.pdf", 42L), (read.OriginalFile.Name, read.OriginalFile.Length));
        Assert.Contains($"api/documents/{document.Id}/original-file", read.OriginalFile.Url);
        Assert.True(found.Found);
        Assert.Equal(document.Id, found.Document.Id);
        // A key that was never allocated yields Found false rather than an error.
        Assert.False((await documents.FindByKey("ZZZZZZZZZZZZZZ")).Found);
        Assert.Equal(signingTime, Assert.Single(await documents.GetSigners(document.Id)).SigningTime);
    }

    [Fact]
    public async Task Blob_is_downloaded_with_its_token_and_a_forged_token_is_refused()
    {
        using var scope = host.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<BlobStorage>().PutAsync(BlobStorageFolders.SignerModels, "report", "report"u8.ToArray());
        // The token names the folder, blob name, content type and length; 6 is the byte length of
        // "report".
        var token = scope.ServiceProvider.GetRequiredService<BlobTokenProvider>().Issue(BlobStorageFolders.SignerModels, "report", "text/plain", 6);
        var blobs = controller<BlobDownloadController>(scope);

        var file = Assert.IsType<Microsoft.AspNetCore.Mvc.FileStreamResult>(await blobs.Get(token));

        Assert.Equal("text/plain", file.ContentType);
        Assert.Equal("report", await new StreamReader(file.FileStream).ReadToEndAsync());
        // Replacing the token's last four characters must make the controller throw an
        // ApiException with the BadBlobToken code instead of serving the blob.
        var refusal = await Assert.ThrowsAsync<Melsano.TelreTo.Site.Classes.ApiException>(() => blobs.Get(token[..^4] + "AAAA"));
        Assert.Equal(ErrorCodesV2.BadBlobToken, refusal.ErrorCode);
    }
}
