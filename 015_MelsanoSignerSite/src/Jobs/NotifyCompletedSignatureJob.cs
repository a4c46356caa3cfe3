/*
 * Sends the signed-document notification e-mail to a list of recipients as a background job.
 * RunAsync hands the work to the BaseJob wrapper, keyed by the document id. runAsync then loads
 * the document, may build a printer-friendly PDF from the stored signed CMS file, formats the
 * message and sends it to each address in turn. The PDF is only produced when the document's size
 * is under the configured e-mail limit, and the formatter is told whether it is attached.
 */
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Jobs;
using Melsano.Spa.Engine.Services;

using Hangfire;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Jobs {

    public interface INotifyCompletedSignatureJob {
        Task RunAsync(Guid docId, List<string> emails, IJobCancellationToken ct);
    }

    public class NotifyCompletedSignatureJob : BaseJob, INotifyCompletedSignatureJob {

        private readonly DocumentRepository documentRepository;
        private readonly IPrinterFriendlyHelper printerFriendlyHelper;
        private readonly BlobStorage blobStorage;
        private readonly MailFormatter mailFormatter;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IMailSender mailSender;

        public NotifyCompletedSignatureJob(ILoggerFactory loggerFactory, IExecutionLocator executionLocator,
            DocumentRepository documentRepository, IPrinterFriendlyHelper printerFriendlyHelper,
            BlobStorage blobStorage, MailFormatter mailFormatter, IOptions<AppGeneralConfig> appGeneralConfig,
            IMailSender mailSender)
            : base(loggerFactory, executionLocator) {
            this.documentRepository = documentRepository;
            this.printerFriendlyHelper = printerFriendlyHelper;
            this.blobStorage = blobStorage;
            this.mailFormatter = mailFormatter;
            this.appGeneralConfig = appGeneralConfig;
            this.mailSender = mailSender;
        }

        /// <summary>
        /// Entry point for the job scheduler. The document id as text and the job cancellation
        /// token go to the base wrapper, which supplies the CancellationToken handed to runAsync.
        /// </summary>
        public async Task RunAsync(Guid docId, List<string> emails, IJobCancellationToken jct) {
            await base.RunAsync($"{docId}", jct, ct => runAsync(docId, emails, ct), true);
        }

        private async Task runAsync(Guid docId, List<string> emails, CancellationToken ct) {
            var doc = await documentRepository.SelectByIdAsync(docId, false);
            byte[] data = null;
            // The comparison is strict, so a document whose FileSize equals the limit gets no
            // attachment. data then stays null, which drives both the body text and the attachment
            // list below.
            if (doc.FileSize < appGeneralConfig.Value.EmailAttachmentSizeLimit) {
                var file = await blobStorage.GetAsync(BlobStorageFolders.CMS, doc.SignedDocument.CMSStorageId);
                // The PDF is generated from the CMS blob of the signed document, passing the
                // document's MIME type and key.
                data = await printerFriendlyHelper.GeneratePrinterFriendlyVersionAsync(file, doc.MimeType, doc.Key, doc);
            }

            var subject = "Documento Assinado";
            var content = mailFormatter.FormatCompletedFastSignature(doc, data != null);
            var attachments = new List<Attachment>();

            if (data != null)
            {
                var stream = new MemoryStream(data);
                // Named after the document with a .pdf extension and labelled application/pdf,
                // because the helper's output is what gets attached.
                attachments.Add(new Attachment(stream, doc.Name + ".pdf", "application/pdf"));
            }

            // Each address gets its own send with the same subject, body and attachment list. An
            // empty list sends nothing, and a send that throws stops the loop for the remaining
            // addresses.
            foreach (var item in emails) {
                await mailSender.SendAsync(item, subject, content, true, attachments);
            }
        }
    }
}
