/*
 * Converts between the EmailMessage model and System.Net.Mail types for code that sends through
 * System.Net.Mail.
 */
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;

namespace Melsano.Commons.EmailSender {
    public static class EmailSenderUtil {
        /// <summary>
        /// The caller disposes the result (it owns the attachment streams).
        /// </summary>
        public static MailMessage ConvertToSystemNetMail(EmailMessage message, string senderAddress) {
            var mail = new MailMessage {
                From = new MailAddress(senderAddress, message.SenderName),
                Subject = message.Subject,
                Body = message.Body,
                IsBodyHtml = message.IsBodyHtml,
            };
            // Only the one recipient in message.To is added.
            mail.To.Add(new MailAddress(message.To.Email, message.To.Name));
            foreach (var replyTo in message.GetAllReplyToAddresses()) {
                mail.ReplyToList.Add(replyTo);
            }
            // A null attachment list adds no attachments.
            foreach (var attachment in message.Attachments ?? Enumerable.Empty<EmailAttachment>()) {
                // Each attachment gets its own MemoryStream over the bytes. The stream belongs to
                // the MailMessage and is released when the message is disposed.
                mail.Attachments.Add(new Attachment(new MemoryStream(attachment.Content), attachment.FileName, attachment.ContentType));
            }
            return mail;
        }

        public static EmailAttachment ConvertFromSystemNetMail(Attachment attachment) {
            // Reads the attachment stream from its current position to the end.
            using var buffer = new MemoryStream();
            attachment.ContentStream.CopyTo(buffer);
            // Falls back to application/octet-stream when the attachment has no content type.
            return new EmailAttachment(buffer.ToArray(), attachment.Name, attachment.ContentType?.MediaType ?? MediaTypeNames.Application.Octet);
        }
    }
}
