using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Signatures;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Services
{
    public class FileValidatorService
    {
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IMimeTypeService mimeTypeService;
        private readonly BusinessService business;

        public FileValidatorService(IOptions<AppGeneralConfig> appGeneralConfig,
            IMimeTypeService mimeTypeService, BusinessService business)
        {
            this.appGeneralConfig = appGeneralConfig;
            this.mimeTypeService = mimeTypeService;
            this.business = business;
        }

        public void ValidateDocumentFiles<T>(string requestKey, List<T> files) where T : UploadModel
        {
            List<string> acceptedTypes = null;
            // When the configured list is empty, only the global MIME check applies; otherwise a
            // type must pass both checks. The list comparison is case-insensitive.
            if (!string.IsNullOrEmpty(appGeneralConfig.Value.DocumentAcceptedMimeTypes))
                acceptedTypes = appGeneralConfig.Value.DocumentAcceptedTypes();
            // Every offending type is reported, including repeats when several files share one
            // type. Errors are added to the model rather than thrown.
            var invalidTypes = files.ConvertAll(f => f.ContentType)
                .FindAll(t => !mimeTypeService.IsAllowed(t)
                    || (acceptedTypes is not null && !acceptedTypes.Any(ac => ac.Equals(t, System.StringComparison.InvariantCultureIgnoreCase))));
            if (invalidTypes.Count > 0)
                business.AddModelError(requestKey, $"The following file types are not accepted: {string.Join(", ", invalidTypes)}");
        }

        public void ValidateDocumentFiles(string requestKey, List<AttachmentUploadModel> attachments) =>
            ValidateDocumentFiles<AttachmentUploadModel>(requestKey, attachments);

        public void ValidateImage(string requestKey, string mimeType)
        {
            if (!mimeTypeService.IsAllowed(mimeType))
                business.AddModelError(requestKey, $"The {mimeType} type is not allowed");
        }

        /// <summary>
        /// The error is recorded first, so EnsureValidModel then sees it together with any earlier
        /// model errors.
        /// </summary>
        public void EnsureValidImage(string requestKey, string mimeType)
        {
            ValidateImage(requestKey, mimeType);
            business.EnsureValidModel();
        }
    }
}
