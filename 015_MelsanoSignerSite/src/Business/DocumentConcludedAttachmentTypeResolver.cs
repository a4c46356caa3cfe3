/*
 * Picks which download form is attached to a concluded document's notification. It starts from the
 * configured type and falls back to Cms when that type's download option is turned off, or when a
 * printer-friendly copy would have too many signers. It returns None when no signed CMS is stored.
 */
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Entities.Extensions;

namespace Melsano.Signer.Site.Business;

public static class DocumentConcludedAttachmentTypeResolver
{
    public static Api.DocumentDownloadTypes Resolve(Document document, AppGeneralConfig appGeneralConfig, DocumentDownloadConfig documentDownloadConfig, PrinterFriendlyConfig printerFriendlyConfig)
    {
        var resolved = appGeneralConfig.DocumentConcludedNotificationAttachmentType;
        // Types with no download toggle of their own count as enabled and pass through unchanged.
        bool isAttachmentOptionEnabled = resolved switch
        {
            Api.DocumentDownloadTypes.PrinterFriendly => documentDownloadConfig.EnablePrinterFriendlyDownload,
            Api.DocumentDownloadTypes.SignatureMarks => documentDownloadConfig.EnableSignatureMarksDownload,
            Api.DocumentDownloadTypes.RubricSigningTags => documentDownloadConfig.EnableSigningTagsDownload,
            _ => true
        };

        if (!isAttachmentOptionEnabled)
            resolved = Api.DocumentDownloadTypes.Cms;

        // A limit of 0 turns this check off. With a limit of 10, a document with 12 signers gets
        // Cms instead of PrinterFriendly.
        if (resolved == Api.DocumentDownloadTypes.PrinterFriendly &&
            printerFriendlyConfig.EmailAttachmentSignersLimit > 0 &&
            document.FlowActions.GetSignersCount() > printerFriendlyConfig.EmailAttachmentSignersLimit)
            resolved = Api.DocumentDownloadTypes.Cms;

        // This check runs last, so a missing signed CMS overrides every earlier choice, even one
        // that was enabled.
        if (string.IsNullOrEmpty(document.SignedDocument?.CMSStorageId))
            resolved = Api.DocumentDownloadTypes.None;

        return resolved;
    }
}
