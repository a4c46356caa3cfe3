/*
 * Checks the declared content types of uploads against the global MIME allow-list and a
 * per-purpose accepted list. Failures are recorded as model errors on BusinessService under the
 * request key instead of being thrown. Only EnsureValidImage goes on to call EnsureValidModel. All
 * other methods leave acting on the errors to their callers.
 */
using Microsoft.Extensions.Options;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attachments;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Configuration;
using System;

namespace Melsano.Signer.Site.Services;

public partial class FileValidatorService
{
    private IOptions<AppGeneralConfig> appGeneralConfig;
    private IMimeTypeService mimeTypeService;
    private BusinessService business;

    public FileValidatorService(IOptions<AppGeneralConfig> appGeneralConfig, IMimeTypeService mimeTypeService, BusinessService business)
    {
        this.appGeneralConfig = appGeneralConfig;
        this.mimeTypeService = mimeTypeService;
        this.business = business;
    }

    public void ValidateDocumentFiles<T>(string requestKey, List<T> files) where T : UploadModel
    {
        this.validateFiles<T>(requestKey, files, appGeneralConfig.Value.DocumentAcceptedTypes());
    }

    public void ValidateAttachmentFiles(string requestKey, List<AttachmentUploadModel> attachments)
    {
        this.validateFiles<AttachmentUploadModel>(requestKey, attachments, appGeneralConfig.Value.AttachmentAcceptedTypes());
    }

    public void ValidateTemplateFile(
        string requestKey,
        UploadModel file,
        TemplateFileTypes fileType)
    {
        // TEMPLATE_FILE_PDF accepts only PDF. Every other template type accepts only the Word
        // OpenXML document type.
        var files = new List<UploadModel>([file]);
        var acceptedExtensions = new List<string>([
            fileType == TemplateFileTypes.TEMPLATE_FILE_PDF ?
                "application/pdf" :
                "application/vnd.openxmlformats-officedocument.wordprocessingml.document"
        ]);
        this.validateFiles<UploadModel>(requestKey, files, acceptedExtensions);
    }

    /// <summary>
    /// A type is rejected when the MIME service disallows it, or when acceptedTypes is non-null and
    /// no entry matches it ignoring case. With null acceptedTypes, only the global check applies.
    /// An empty file list adds no error. Each failing file appears once in a single combined
    /// message, so duplicate types are repeated there.
    /// </summary>
    private void validateFiles<T>(string requestKey, List<T> files, List<string> acceptedTypes) where T : UploadModel
    {
        List<string> notAllowed = files.ConvertAll(f => f.ContentType)
            .FindAll(t => !mimeTypeService.IsAllowed(t) || (acceptedTypes != null && !acceptedTypes.Any(ac => ac.Equals(t, StringComparison.InvariantCultureIgnoreCase))));
        if (notAllowed.Count > 0)
        {
            business.AddModelError(requestKey, "The following file types are not accepted: " + string.Join(", ", notAllowed));
        }
    }

    /// <summary>
    /// Applies only the global allow-list, with no per-purpose list.
    /// </summary>
    public void ValidateImage(string requestKey, string mimeType)
    {
        if (!mimeTypeService.IsAllowed(mimeType))
        {
            business.AddModelError(requestKey, "The " + mimeType + " type is not allowed");
        }
    }

    /// <summary>
    /// Records any image error first and then calls EnsureValidModel, so that check already sees
    /// this error.
    /// </summary>
    public void EnsureValidImage(string requestKey, string mimeType)
    {
        ValidateImage(requestKey, mimeType);
        business.EnsureValidModel();
    }
}
