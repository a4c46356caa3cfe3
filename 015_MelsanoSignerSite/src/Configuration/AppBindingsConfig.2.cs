/*
 * Forwarded-header and proxy settings; the forward limit is nullable, so it may stay unset.
 */
namespace Melsano.Signer.Site.Configuration;

public class AppBindingsConfig
{
    public bool AcceptForwardedHostHeader { get; set; }
    public int? ReverseProxyForwardLimit { get; set; }
    public bool DangerousDisableReverseProxyForwardLimit { get; set; }
}
