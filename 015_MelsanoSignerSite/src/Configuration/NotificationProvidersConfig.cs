/*
 * Sets the notification provider options. DefaultSendAttemptTimeout is static, so other code can
 * use the one-minute default.
 */
namespace Melsano.Signer.Site.Configuration;

public class NotificationProvidersConfig
{
	public static readonly TimeSpan DefaultSendAttemptTimeout = TimeSpan.FromMinutes(1);
	public string ManualUrl { get; set; }
	public bool EnableUiConfiguration { get; set; } = true;
	public TimeSpan SendAttemptTimeout { get; set; } = DefaultSendAttemptTimeout;
	public int JobWorkerCount { get; set; } = 3;
}
