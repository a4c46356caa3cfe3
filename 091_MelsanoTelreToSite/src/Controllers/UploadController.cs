using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.File;
using Melsano.TelreTo.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.TelreTo.Site.Controllers
{
	/// <summary>
	/// Controller for basic ways to upload files.
	/// </summary>
	[DocumentedApi]
	[ApiController]
	public class UploadController : Controller {
        private readonly AppUploadService uploadService;
        private readonly LegacyUploadService legacyUploadService;

        public UploadController(
             AppUploadService uploadService,
             LegacyUploadService legacyUploadService
        ) {
            this.uploadService = uploadService;
            this.legacyUploadService = legacyUploadService;
        }

        /// <summary>
        /// Receives an file using HTTP POST. The file can be sent as a single blob or as a Form.
        /// </summary>
        /// <response code="200">Success</response>
        /// <response code="401">Unauthorized: The API token is invalid</response>
        /// <response code="413">File too large: This account hasn't storage space enough to save this file</response>
        /// <response code="403">Forbidden: This account doesn't support storage</response>
        /// <response code="429">TooManyRequests: This account reached the upload request limit per second</response>
        [HttpPost("api/plain-uploads")]
        // Prevents the binder from trying to build the form model, which consumes too much memory on large files
        [DisableFormValueModelBinding]
        public async Task<FileReferenceModel> Upload() {
            return await uploadService.UploadAsync(Request);
        }
        #region Obsolete
        /// <summary>
        /// [Obsolete] Begins a multipart upload request.
        /// Please check the new POST /Api/plain-uploads instent.
        /// </summary>
        [HttpPost("Api/MultipartUploads")]
        public async Task<MultipartUploadBeginResponse> BeginMultipartUpload() {
            return await legacyUploadService.BeginMultipartUploadAsync();
        }

		/// <summary>
		/// [Obsolete] Uploads a part of a multipart upload request.
		/// Please check the new POST NEW /Api/plain-uploads instent.
		/// </summary>
		/// <param name="token">The upload token returned by the BeginMultipartUpload action</param>
		/// <param name="partNumber">The ordinal number of the part within the multipart upload</param>
        [HttpPost("Api/MultipartUploads/{token}/{partNumber}")]
        [DisableFormValueModelBinding]
        public async Task<IActionResult> UploadPart(string token,  int partNumber) {
            // The returned ETag must be sent back by the client in the end request to identify
            // this part.
            var etag = await legacyUploadService.UploadPartAsync(Request, token, partNumber);
            Response.Headers.ETag = etag;
            return Ok();
        }

		/// <summary>
		/// [Obsolete] Finalizes a multipart upload request.
        /// Please check the new POST /Api/plain-uploads instent.
		/// </summary>
		/// <param name="token">The upload token returned by the BeginMultipartUpload action</param>
        [HttpPost("Api/MultipartUploads/{token}")]
        public async Task EndMultipartUpload(string token, MultipartUploadEndRequest request) {
            // The part ETags from the client decide which parts are joined, so parts missing from
            // the list are not part of the result.
            await legacyUploadService.EndMultipartUploadAsync(token, request.PartETags);
		}
#endregion
	}

}
