/*
 * Emails the signed file of a completed document to each given address. The public entry point
 * hands the work to the inherited job runner. The private worker then loads the document with its
 * related data and builds a localized subject, body and attachment name. It downloads the signed
 * file from blob storage and mails each recipient in turn. Collaborators arrive through the
 * constructor and are only read afterward.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Hangfire;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Jobs
{
    public class NotifyCompletedActionsJob : BaseJob, INotifyCompletedActionsJob
    {
        private readonly DocumentRepository documentRepository;
        private readonly IPrinterFriendlyHelper printerFriendlyHelper;
        private readonly BlobStorage blobStorage;
        private readonly MailFormatter mailFormatter;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IMailSender mailSender;
        private readonly IOptions<GeneralConfig> generalConfig;
        private readonly IStringLocalizer<NotifyCompletedActionsJob> notifyCompletedActionLocalizer;

        public NotifyCompletedActionsJob(
            ILoggerFactory loggerFactory,
            IExecutionLocator executionLocator,
            DocumentRepository documentRepository,
            IPrinterFriendlyHelper printerFriendlyHelper,
            BlobStorage blobStorage,
            MailFormatter mailFormatter,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IMailSender mailSender,
            IOptions<GeneralConfig> generalConfig,
            IStringLocalizer<NotifyCompletedActionsJob> notifyCompletedActionLocalizer)
            : base(loggerFactory, executionLocator)
        {
            this.documentRepository = documentRepository;
            this.printerFriendlyHelper = printerFriendlyHelper;
            this.blobStorage = blobStorage;
            this.mailFormatter = mailFormatter;
            this.appGeneralConfig = appGeneralConfig;
            this.mailSender = mailSender;
            this.generalConfig = generalConfig;
            this.notifyCompletedActionLocalizer = notifyCompletedActionLocalizer;
        }

        public async Task RunNotifyCompletedSignatureAsync(Guid docId, List<string> emails, IJobCancellationToken jct)
        {
            // The base runner supplies the plain CancellationToken that is passed to the worker.
            // The string argument is a label built from the document id, such as "Signature:"
            // followed by the Guid.
            await base.RunAsync($"Signature:{docId}", jct, (ct) => this.runNotifyCompletedSignatureAsync(docId, emails, ct), true);
        }

        private async Task runNotifyCompletedSignatureAsync(Guid docId, List<string> emails, CancellationToken ct)
        {
            // These are navigation paths to load with the document, written as dot-separated
            // property chains. For example, the third one expands to "CustomFields.Form.Signers",
            // which pulls in each custom field's form and that form's signers.
            var includes = new[]
            {
                nameof(Entities.Document.Owner),
                $"{nameof(Entities.Document.CustomFields)}.{nameof(Entities.DocumentCustomField.Form)}.{nameof(Entities.DocumentCustomField.Form.CustomFields)}",
                $"{nameof(Entities.Document.CustomFields)}.{nameof(Entities.DocumentCustomField.Form)}.{nameof(Entities.DocumentCustomField.Form.Signers)}",
                $"{nameof(Entities.Document.Signers)}",
            };
            var doc = await documentRepository.GetAsync(docId, includes);

            var subject = this.notifyCompletedActionLocalizer.GetString(MailFormatter.NOTIFY_COMPLETED_SIGNATURE_KEY_3, doc.Name ?? "");

            // The localized "DocumentWord" text is joined to the name with no separator, and then
            // the extension is dropped: "Document" with "Contract.pdf" gives "DocumentContract"
            // before normalization.
            var fileName = this.notifyCompletedActionLocalizer.GetString("DocumentWord").Value + doc.Name;
            fileName = Path.GetFileNameWithoutExtension(fileName);
            fileName = MailHelper.NormalizeAttachmentFileName(fileName);

            var message = new StringBuilder();
            // The fallback text is used only when the localized Value is null; the document name
            // is passed to the resource as a format argument.
            message.AppendLine(notifyCompletedActionLocalizer.GetString(MailFormatter.NOTIFY_COMPLETED_SIGNATURE_KEY_1, doc.Name).Value ?? $"Document '{doc.Name}'");
            message.AppendLine(notifyCompletedActionLocalizer.GetString(MailFormatter.NOTIFY_COMPLETED_SIGNATURE_KEY_3, doc.Name ?? ""));
            var body = message.ToString();

            var attachments = new List<Attachment>();
            // The signed file is read from the configured proofs location into a byte array and
            // then wrapped in a memory stream for the attachment.
            var data = await blobStorage.DownloadAsync(this.appGeneralConfig.Value.CloudStorage.Proofs, doc.SignedFileUri);
            // The extension comes from the signed file's URI, so "DocumentContract" with a ".pdf"
            // URI becomes "DocumentContract.pdf"; Path.GetFileName then keeps only the last path
            // segment.
            var thisFileName = MailHelper.NormalizeAttachmentFileName($"{fileName}{Path.GetExtension(doc.SignedFileUri)}");
            attachments.Add(new Attachment(new MemoryStream(data), Path.GetFileName(thisFileName)));

            // Each address gets its own message with the same subject, body and attachment list.
            // An empty list sends nothing, though the document is still loaded and downloaded.
            foreach (var email in emails)
            {
                this.logger.LogInformation($"sending notification to {email} (document '{doc.Name}')");

                await this.mailSender.SendMessageAsync(to: email,
                    subject: subject,
                    body: body,
                    isHtml: false,
                    attachments: attachments);
            }
        }
    }
}
