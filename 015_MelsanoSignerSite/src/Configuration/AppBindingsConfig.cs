namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Configuration for the application's network bindings.
/// </summary>
public class AppBindingsConfig
{
    /// <summary>
    /// Whether to accept the X-Forwarded-Host header in reverse proxies.
    /// </summary>
    public bool AcceptForwardedHostHeader { get; set; }

    /// <summary>
    /// The maximum number of proxies that a request can be forwarded across for ForwardedFor and ForwardedHost.
    /// If not specified, only one proxy will be evaluated in header forwarding.
    /// </summary>
    public int? ReverseProxyForwardLimit { get; set; }

    /// <summary>
    /// Indicates if the ForwardLimit limit is disabled.
    /// This overrides the ForwardLimit if specified.
    /// </summary>
    public bool DangerousDisableReverseProxyForwardLimit { get; set; }
}
