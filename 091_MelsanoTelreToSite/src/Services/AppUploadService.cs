/*
 * Wraps the upload service. Segmented-upload starts pass straight through. After an upload, it
 * reads the stored blob's length from the Uploads folder and issues a blob token for it, returning
 * both in a file reference.
 */
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;

namespace Melsano.TelreTo.Site.Services;

public class AppUploadService {
    private readonly IUploadService provider;
    private readonly BlobTokenProvider blobTokenProvider;
    private readonly BlobStorage blobStorage;

    public AppUploadService(IUploadService provider, BlobTokenProvider blobTokenProvider, BlobStorage blobStorage) {
        this.provider = provider;
        this.blobTokenProvider = blobTokenProvider;
        this.blobStorage = blobStorage;
    }

    public async Task<string> StartSegmentedUploadAsync() {
        return await provider.StartSegmentedUploadAsync();
    }

    public async Task<FileReferenceModel> UploadAsync(HttpRequest request, string? segmentedUploadTicket = null) {
        var model = await provider.UploadAsync(request, segmentedUploadTicket, null);
        
        // A null model from the provider is returned as null, with no blob lookup and no token
        // issued.
        if (model is null) {
            return null;
        }

        var blobInfo = await blobStorage.GetBlobInfoAsync(BlobStorageFolders.Uploads, model.Id);

        // The token carries folder, id, content type and length, and is issued non-persistent, so
        // it expires after the configured validity.
        var tokenString = blobTokenProvider.Issue(BlobStorageFolders.Uploads, model.Id.ToString(), model.ContentType, blobInfo.Length);

        return new FileReferenceModel {
            BlobToken = tokenString,
            MimeType = model.ContentType,
            Name = model.Name,
            Url = model.Location,
            Length = blobInfo.Length
        };
    }
}
