namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Outgoing HTTP proxy (section "Proxy"); no Address means no proxy (Util.GetWebProxy).
/// </summary>
public class ProxyConfig
{
	public string Address { get; set; }
	public bool BypassOnLocal { get; set; }
	public bool UseDefaultCredentials { get; set; }
	public string Username { get; set; }
	public string Password { get; set; }
}
