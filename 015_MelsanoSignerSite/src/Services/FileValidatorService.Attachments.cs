/*
 * Lets callers validate a list of attachment upload models by forwarding it to the generic
 * ValidateDocumentFiles, with the type argument fixed to AttachmentUploadModel.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Business;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Services
{
    public partial class FileValidatorService
    {

        public void ValidateDocumentFiles(string requestKey, List<AttachmentUploadModel> attachments) =>
            ValidateDocumentFiles<AttachmentUploadModel>(requestKey, attachments);
    }
}
