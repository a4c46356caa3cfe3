/*
 * Email flags: unsubscribe is off and tracking on unless configured otherwise.
 */
namespace Melsano.Signer.Site.Configuration;

public class AppEmailConfig
{
    public bool EnableUnsubscribe { get; set; }
    public bool EnableTracking { get; set; } = true;
}
