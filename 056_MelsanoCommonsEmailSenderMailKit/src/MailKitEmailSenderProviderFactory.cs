/*
 * Creates a MailKit sender provider for each named sender and passes every one of them the single
 * SmtpClientProvider this factory holds, so all leases come from the same pools.
 */
namespace Melsano.Commons.EmailSender.MailKit;

internal class MailKitEmailSenderProviderFactory : IEmailSenderProviderFactory<MailKitEmailSenderOptions>
{
    private readonly SmtpClientProvider smtpClientProvider;

    public MailKitEmailSenderProviderFactory(SmtpClientProvider smtpClientProvider)
    {
        this.smtpClientProvider = smtpClientProvider;
    }

    public IEmailSenderProvider CreateProvider(string name, MailKitEmailSenderOptions options)
        => new MailKitEmailSenderProvider(name, options, smtpClientProvider);
}
