/*
 * Receives MailKit's raw SMTP traffic and writes it to debug logs. Unless sensitive data logging
 * is enabled in the default EmailSenderServicesOptions, buffers may be replaced by a redaction
 * marker. In that mode client buffers are always redacted, and server buffers appear as text only
 * when a secret detector is set and reports no secrets.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.EmailSender.MailKit;

internal class SmtpProtocolLogger : global::MailKit.IProtocolLogger
{
    private readonly ILogger logger;
    private readonly Lazy<EmailSenderServicesOptions> options;

    public SmtpProtocolLogger(ILogger<SmtpProtocolLogger> logger, IOptionsMonitor<EmailSenderServicesOptions> options)
    {
        this.logger = logger;
        // Lazy defers reading the default named options until the first log line and then keeps
        // that value for the logger's lifetime.
        this.options = new Lazy<EmailSenderServicesOptions>(() => options.Get(Options.DefaultName));
    }

    public global::MailKit.IAuthenticationSecretDetector? AuthenticationSecretDetector { get; set; }

    public void LogConnect(Uri uri)
    {
        logger.LogDebug("Connected to {Uri}", uri);
    }

    public void LogClient(byte[] buffer, int offset, int count)
    {
        logger.LogDebug("Client: {SmtpMessage}", getLogMessage(buffer, offset, count, false));
    }

    public void LogServer(byte[] buffer, int offset, int count)
    {
        logger.LogDebug("Server: {SmtpMessage}", getLogMessage(buffer, offset, count, true));
    }

    private string getLogMessage(byte[] buffer, int offset, int count, bool useSecretDetector = true)
    {
        if (!shouldRedactLogMessage(buffer, offset, count, useSecretDetector))
            return Encoding.UTF8.GetString(buffer, offset, count);

        // don't put any data in the message because it could contain secrets
        return "[REDACTED]";
    }

    /// <summary>
    /// For example, with sensitive logging off and a detector that finds no secrets, a server
    /// buffer is logged as text. With no detector set, the ?? true makes it redacted.
    /// </summary>
    private bool shouldRedactLogMessage(byte[] buffer, int offset, int count, bool useSecretDetector)
    {
        if (!options.Value.EnableSensitiveDataLogging)
        {
            // if detector is not provided, explicitly assume message contains secrets
            return !useSecretDetector ||
                   (AuthenticationSecretDetector?.DetectSecrets(buffer, offset, count)?.Any()
                   ?? true);
        }

        return false;
    }

    public void Dispose()
    {
    }
}
