/*
 * Streams a stored blob to anyone holding a valid download token. The token alone identifies the
 * folder, the name and the MIME type.
 */
namespace Melsano.TelreTo.Site.Controllers;

using Melsano.TelreTo.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

[ApiController]
[Route("api/blobs")]
public class BlobDownloadController : ControllerBase
{
    private readonly BlobTokenProvider blobTokenProvider;
    private readonly BlobStorage blobStorage;

    public BlobDownloadController(BlobTokenProvider blobTokenProvider, BlobStorage blobStorage)
    {
        this.blobTokenProvider = blobTokenProvider;
        this.blobStorage = blobStorage;
    }

    [AllowAnonymous]
    [HttpGet]
    public async Task<IActionResult> Get(string token)
    {
        blobTokenProvider.EnsureValidToken(token, out var tokenData);

        var stream = await blobStorage.OpenReadAsync(tokenData.Folder, tokenData.Name);
        // The stream is handed to the file result, which disposes it after sending. An empty MIME
        // type falls back to application/octet-stream.
        return File(stream, !string.IsNullOrEmpty(tokenData.MimeType) ? tokenData.MimeType : "application/octet-stream");
    }
}
