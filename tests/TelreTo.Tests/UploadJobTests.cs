using Melsano.TelreTo.Site.Controllers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace TelreTo.Tests;

/// <summary>
/// Uploads: a file posted as a multipart form to UploadController's plain upload is stored and referenced by a blob
/// token, with which it is downloaded back.
/// </summary>
public class UploadJobTests : TelreToHostTests
{
    [Fact]
    public async Task Plain_upload_is_stored_and_downloaded_with_its_blob_token()
    {
        using var scope = host.Services.CreateScope();
        var uploads = controller<UploadController>(scope);
        var form = new MultipartFormDataContent { { new StringContent("contract.txt"), "name" }, { new StringContent("text/plain"), "contentType" }, { new ByteArrayContent("contract"u8.ToArray()), "file", "contract.txt" } };
        uploads.Request.ContentType = form.Headers.ContentType!.ToString();
        uploads.Request.Body = await form.ReadAsStreamAsync();

        var uploaded = await uploads.Upload();
        var file = Assert.IsType<FileStreamResult>(await controller<BlobDownloadController>(scope).Get(uploaded.BlobToken));

        Assert.Equal(("contract.txt", "text/plain", 8L), (uploaded.Name, uploaded.MimeType, uploaded.Length));
        Assert.Equal("contract", await new StreamReader(file.FileStream).ReadToEndAsync());
    }
}
