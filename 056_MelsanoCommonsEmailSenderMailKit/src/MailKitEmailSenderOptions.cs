/*
 * Settings for the MailKit sender that extend the common SMTP options with the TLS mode,
 * connection pooling and server certificate checks.
 */
using MailKit.Security;

namespace Melsano.Commons.EmailSender.MailKit;

public class MailKitEmailSenderOptions : CommonSmtpOptions
{
    public SecureSocketOptions? SecureSocketOption { get; set; }
    public bool PoolConnections { get; set; }
    public TimeSpan ConnectionKeepAlive { get; set; } = TimeSpan.FromSeconds(15);

    /// <summary>
    /// Reads and writes ConnectionKeepAlive in seconds; setting 30 stores a 30-second TimeSpan.
    /// </summary>
    public double ConnectionKeepAliveSeconds
    {
        get => ConnectionKeepAlive.TotalSeconds;
        set => ConnectionKeepAlive = TimeSpan.FromSeconds(value);
    }

    public bool DangerousAcceptAnyServerCertificate { get; set; }
    public string? ServerCertificateThumbprint { get; set; } = null;
}
