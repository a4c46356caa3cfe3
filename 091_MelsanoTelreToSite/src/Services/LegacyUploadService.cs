/*
 * Runs a three-step segmented upload into the Uploads blob folder: begin, upload parts, end. Begin
 * creates a GUID-named blob and starts a segmented upload. It returns a blob token wrapping the
 * folder, name and upload ticket, plus the part size to use. Each part upload and the completion
 * take that token back, check it and use the ticket inside it, so the client holds only the token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNetCore.Http;

namespace Melsano.TelreTo.Site.Services
{
    public class LegacyUploadService
    {
        private readonly BlobStorage blobStorage;
        private readonly BlobTokenProvider blobTokenProvider;

        public LegacyUploadService(BlobStorage blobStorage, BlobTokenProvider blobTokenProvider)
        {
            this.blobStorage = blobStorage;
            this.blobTokenProvider = blobTokenProvider;
        }

        public async Task<MultipartUploadBeginResponse> BeginMultipartUploadAsync()
        {
            // A fresh GUID per upload keeps concurrent uploads from sharing a blob name.
            string blobName = Guid.NewGuid().ToString();

            string uploadTicket = await blobStorage.StartSegmentedUploadAsync(BlobStorageFolders.Uploads, blobName);

            var blobTokenData = new BlobTokenData()
            {
                Folder = BlobStorageFolders.Uploads,
                Name = blobName,
                UploadTicket = uploadTicket
            };

            return new MultipartUploadBeginResponse()
            {
                BlobToken = blobTokenProvider.Issue(blobTokenData, false),
                PartSize = blobStorage.SegmentLength
            };
        }

        public async Task<string> UploadPartAsync(HttpRequest request, string token, int partNumber)
        {
            string uploadTicket = getUploadTicket(token);
            var md5 = request.Headers.ContentMD5.FirstOrDefault();
            // A missing or empty Content-MD5 header passes null. A present value must be valid
            // Base64, or Convert.FromBase64String throws FormatException.
            byte[] contentMD5 = string.IsNullOrEmpty(md5) ? null : Convert.FromBase64String(md5);
            // Returns the storage segment id, and the caller collects these ids for
            // EndMultipartUploadAsync.
            return await blobStorage.UploadSegmentAsync(uploadTicket, partNumber, request.Body, contentMD5);
        }

        public async Task EndMultipartUploadAsync(string token, List<string> segmentsIds)
        {
            // Checked before the token, so an empty list reports EMPTY_UPLOAD even when the token
            // is also bad.
            if (segmentsIds == null || !segmentsIds.Any())
            {
                throw new ApiException(Api.ErrorCodesV2.EMPTY_UPLOAD, "The blob must have at least one part");
            }

            string uploadTicket = getUploadTicket(token);

            await blobStorage.CompleteSegmentedUploadAsync(uploadTicket, segmentsIds);
        }

        private string getUploadTicket(string token)
        {
            blobTokenProvider.EnsureValidToken(token, out var blobTokenData);

            // Refuses tokens for other folders, or tokens without an upload ticket, even when
            // EnsureValidToken accepted them.
            if (blobTokenData.Folder != BlobStorageFolders.Uploads || string.IsNullOrEmpty(blobTokenData.UploadTicket))
            {
                throw new ApiException(Api.ErrorCodesV2.UNEXPECTED_TOKEN_USAGE, "This blob token cannot be used on this action");
            }

            return blobTokenData.UploadTicket;
        }
    }
}
