/*
 * Sends one e-mail per call. It first checks the Email:Enabled flag, then copies any
 * System.Net.Mail attachments into byte-array attachments and builds the engine's own message
 * type. A new sender from the factory sends it, and the recipient and subject are logged.
 */
using System.Net.Mail;
using Melsano.Commons.EmailSender;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Services;

/// <summary>
/// Sends the engine's e-mails through the configured e-mail sender ("Email" section); refuses when e-mail is disabled.
/// </summary>
public class MailSender : IMailSender
{
    private readonly IEmailSenderFactory emailSenderFactory;
    private readonly IOptions<EmailConfig> emailConfig;
    private readonly ILogger<MailSender> logger;

    public MailSender(IEmailSenderFactory emailSenderFactory, IOptions<EmailConfig> emailConfig, ILogger<MailSender> logger)
    {
        this.emailSenderFactory = emailSenderFactory;
        this.emailConfig = emailConfig;
        this.logger = logger;
    }

    public async Task SendAsync(string toAddress, string subject, string body, bool isBodyHtml, List<Attachment>? attachments = null,
        List<string>? replyToAddresses = null, string? senderName = null)
    {
        // When Email:Enabled is false the call throws before any message is built or any
        // attachment stream is read.
        if (!emailConfig.Value.Enabled)
        {
            throw new InvalidOperationException("E-mail sending is disabled (setting Email:Enabled)");
        }
        // Each attachment's stream is copied into memory here, from its current position. A null
        // name becomes "attachment", and the media type comes from the attachment's ContentType. A
        // null attachments list stays null.
        var message = new EmailMessage(toAddress, subject, body, isBodyHtml)
        {
            SenderName = senderName,
            ReplyToAddresses = replyToAddresses,
            Attachments = attachments?.Select(a => new EmailAttachment(readAll(a.ContentStream), a.Name ?? "attachment", a.ContentType.MediaType)).ToList(),
        };
        // A new sender is made for each call and is disposed when the method returns, after the
        // awaited send has completed.
        using var sender = emailSenderFactory.CreateEmailSender();
        var result = await sender.SendAsync(message);
        logger.LogInformation("E-mail sent to {To}: {Subject}", toAddress, subject);
    }

    /// <summary>
    /// Copies synchronously into a fresh MemoryStream; the source stream is left open, as it is not
    /// disposed here.
    /// </summary>
    private static byte[] readAll(Stream stream)
    {
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }
}
