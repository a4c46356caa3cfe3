/*
 * Wraps a connected SmtpClient together with the sender name and options it was created for, so
 * that Dispose can hand it back to SmtpClientProvider.
 */
using MailKit.Net.Smtp;
using MimeKit;

namespace Melsano.Commons.EmailSender.MailKit;

internal class SmtpClientLease : IDisposable
{
    private readonly SmtpClientProvider smtpClientProvider;

    public SmtpClientLease(SmtpClient smtpClient, string senderName, MailKitEmailSenderOptions options, SmtpClientProvider smtpClientProvider)
    {
        Client = smtpClient;
        SenderName = senderName;
        Options = options;
        this.smtpClientProvider = smtpClientProvider;
    }

    public SmtpClient Client { get; }
    public string SenderName { get; }
    public MailKitEmailSenderOptions Options { get; }

    public Task<string> SendAsync(MimeMessage message, CancellationToken cancellationToken = default)
        => Client.SendAsync(message, cancellationToken);

    /// <summary>
    /// Disposing does not close the connection here; ReleaseClient decides whether to pool the
    /// client or disconnect it.
    /// </summary>
    public void Dispose()
    {
        smtpClientProvider.ReleaseClient(this);
    }
}
