/*
 * Data types for sending e-mail: a message with its recipient, contents, attachments and reply-to
 * addresses, the address and attachment types it holds, and the result a send returns. The message
 * keeps reply-to in two fields, a single address and a list, and GetAllReplyToAddresses merges
 * them into one list that HasReplyToAddress tests.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.EmailSender {
    /// <summary>
    /// One e-mail to one recipient. A null SenderName or reply-to takes the sender's configured one.
    /// </summary>
    public class EmailMessage {
        public EmailMessage() { }

        /// <summary>
        /// Wraps the recipient in an EmailAddress with no display name; Attachments, SenderName and
        /// both reply-to fields stay null.
        /// </summary>
        public EmailMessage(string to, string subject, string body, bool isBodyHtml) {
            To = new EmailAddress(to);
            Subject = subject;
            Body = body;
            IsBodyHtml = isBodyHtml;
        }

        public EmailAddress To { get; set; }
        public string SenderName { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public bool IsBodyHtml { get; set; }
        public List<EmailAttachment> Attachments { get; set; }
        public string ReplyToAddress { get; set; }
        public List<string> ReplyToAddresses { get; set; }

        /// <summary>
        /// With ReplyToAddress "a@x" and ReplyToAddresses ["", "a@x"] the merged list is ["a@x"],
        /// so this is true; with both null the list is empty and this is false.
        /// </summary>
        public bool HasReplyToAddress => GetAllReplyToAddresses().Any();

        /// <summary>
        /// ReplyToAddress first, then ReplyToAddresses; empty entries and repeats are dropped.
        /// </summary>
        public List<string> GetAllReplyToAddresses() =>
            new[] { ReplyToAddress }.Concat(ReplyToAddresses ?? new List<string>())
                .Where(a => !string.IsNullOrWhiteSpace(a)).Distinct().ToList();
    }

    public class EmailAddress {
        public EmailAddress(string email, string name = null) {
            Email = email;
            Name = name;
        }

        public string Email { get; set; }
        public string Name { get; set; }
    }

    public class EmailAttachment {
        public EmailAttachment(byte[] content, string fileName, string contentType) {
            Content = content;
            FileName = fileName;
            ContentType = contentType;
        }

        public byte[] Content { get; set; }
        public string FileName { get; set; }
        public string ContentType { get; set; }
    }

    public class EmailSendResult {
        /// <summary>
        /// One shared instance with a null MessageId.
        /// </summary>
        public static readonly EmailSendResult Empty = new EmailSendResult(null);

        public EmailSendResult(string messageId) {
            MessageId = messageId;
        }

        /// <summary>
        /// The id the provider gave the message, where it gives one.
        /// </summary>
        public string MessageId { get; }
    }
}
