/*
 * Sends an EmailMessage over SMTP by converting it to a System.Net.Mail message, then to a MimeKit
 * message, and handing that to a leased SMTP client. The lease is taken lazily on the first send
 * and kept for the life of the instance. Dispose returns the lease to SmtpClientProvider, which
 * either pools the connection or disconnects it.
 */
using MimeKit;

namespace Melsano.Commons.EmailSender.MailKit;

internal class MailKitEmailSenderProvider : IEmailSenderProvider, IDisposable
{
    public const string ProviderType = "MailKit";

    private readonly string name;
    private readonly MailKitEmailSenderOptions options;
    private readonly SmtpClientProvider smtpClientProvider;
    private SmtpClientLease? smtpClient;

    public MailKitEmailSenderProvider(string name, MailKitEmailSenderOptions options, SmtpClientProvider smtpClientProvider)
    {
        this.name = name;
        this.options = options;
        this.smtpClientProvider = smtpClientProvider;
    }

    public string Type => ProviderType;

    public async Task<EmailSendResult> SendAsync(EmailMessage message, CancellationToken cancellationToken)
    {
        using var systemNetMailMessage = EmailSenderUtil.ConvertToSystemNetMail(message, options.SenderAddress);
        using var mimeMessage = MimeMessage.CreateFromMailMessage(systemNetMailMessage);

        // A lease is fetched only when none is held, so later sends on this instance reuse the
        // same connection.
        await initAsync(cancellationToken);
        await smtpClient!.SendAsync(mimeMessage, cancellationToken);

        return EmailSendResult.Empty;
    }

    private async Task initAsync(CancellationToken cancellationToken)
    {
        if (smtpClient == null)
        {
            smtpClient = await smtpClientProvider.GetClientAsync(name, options, cancellationToken);
        }
    }

    public void Dispose()
    {
        smtpClient?.Dispose();
        smtpClient = null;
    }
}
